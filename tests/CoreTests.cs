using Xunit;

namespace 猫娘.Tests
{
    public class CoreTests
    {
        public CoreTests() { Game.FreshDay(); }

        [Fact]
        public void PetRaisesAffectionAndSpendsAnAction()
        {
            int aff = Program.haogan.get(), act = Program.days.get_available_action();
            string o = Game.Run(LocManager.Get("cmd_pet"));
            Assert.True(Program.haogan.get() > aff);
            Assert.Equal(act - 1, Program.days.get_available_action());
            Assert.Contains("[", o);
        }
    }
}
