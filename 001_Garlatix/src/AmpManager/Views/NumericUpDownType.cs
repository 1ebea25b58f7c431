/*
 * Names the two NumericUpDown step directions: Down 0, Up 1.
 */
namespace Garlatix.AmpManager.Views
{
    /// <summary>
    /// NumericUpDownのボタン増減の種別
    /// </summary>
    public enum NumericUpDownType
    {
        Down,
        Up,
    }
}
