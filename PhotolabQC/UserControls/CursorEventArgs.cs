/*
 * Event data that carries a row and a column as public fields.
 */
namespace PhotoLabQc.UserControls;

public class CursorEventArgs : EventArgs
{
    public int Row;

    public int Column;
}
