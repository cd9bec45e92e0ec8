/*
 * Outcome a window reports: OK or Cancel.
 */
namespace CalculMental.Fenetre
{
    public enum WindowBackCall
    {
        OK,
        Cancel
    }
}
