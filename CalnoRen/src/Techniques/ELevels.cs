/*
 * Creates ELevel items for the base Levels collection and subscribes level_LevelChanged to each
 * one's PropertyChanged.
 */
namespace CalnoRen.Techniques
{
    public class ELevels : Levels
    {
        internal ELevels(int capacity) : base(capacity)
        {
        }

        protected override EILevel NewLevel()
        {
            ELevel newItem = new ELevel();
            newItem.PropertyChanged += level_LevelChanged;
            return newItem;
        }
    }
}
