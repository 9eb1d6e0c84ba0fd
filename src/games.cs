namespace 猫娘
{
    public class games
    {
        public void initialization() { }
        public void start() { }
        public void FishOnly() { }
    }
}
