namespace 猫娘
{
    public static class MemorySystem
    {
        public static void RecordTravel(string locationId) { }
    }
}
