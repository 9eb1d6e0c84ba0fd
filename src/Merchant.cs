namespace 猫娘
{
    public static class WanderingMerchant
    {
        public static bool IsHere => false;
        public static void DisplayShop() { }
        public static bool BuySpecial(int id, out string name, out int price) { name = null; price = 0; return false; }
        public static void ApplyEffect(int id) { }
        public static void ConsumeStay() { }
    }

    public static class InventorySystem
    {
        public static void Display() { }
        public static void Upgrade(int slots, int cost) { }
    }
}
