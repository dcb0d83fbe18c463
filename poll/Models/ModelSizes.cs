/*
 * Each property multiplies its design size by App.gScale whenever it is read, so a value follows
 * the current gScale rather than the one at construction; with gScale 1.5, size16 gives 24.
 */
namespace poll.Models
{
    /// <summary>
    /// Design sizes of the 414x896 layout, scaled to this screen by App.gScale.
    /// </summary>
    public class ModelSizes
    {
        public double size8 => 8 * App.gScale;
        public double size12 => 12 * App.gScale;
        public double size14 => 14 * App.gScale;
        public double size16 => 16 * App.gScale;
        public double size18 => 18 * App.gScale;
        public double size24 => 24 * App.gScale;
        public double size28 => 28 * App.gScale;
        public double size30 => 30 * App.gScale;
        public double size32 => 32 * App.gScale;
        public double size34 => 34 * App.gScale;
        public double size40 => 40 * App.gScale;
        public double size48 => 48 * App.gScale;
        public double size100 => 100 * App.gScale;
        public double size200 => 200 * App.gScale;
    }
}
