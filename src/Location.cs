/*
 * Plain data holder for one map place: identity, display text, affection needed, events and drop
 * table.
 */
namespace 猫娘
{
    // 地图上的一个地点（MapManager 使用）
    public class Location
    {
        public string Id;
        public string Name;
        public string Description;
        public string Emoji;
        public int RequiredAffection;
        public string[] Events;
        public int[] DropTable;
    }
}
