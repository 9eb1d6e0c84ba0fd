namespace 猫娘
{
    public partial class Program
    {
        private static void DoJue() { }
    }
}
