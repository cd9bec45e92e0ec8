using System.Windows.Controls;

namespace CalculMental.Custom_Object
{
    /// <summary>
    /// Controls built in code that carry the index of the question or exercise set they act on.
    /// </summary>
    public class IDButton : Button
    {
        public int ID;
    }

    public class IDIntegerUpDown : Xceed.Wpf.Toolkit.IntegerUpDown
    {
        public int ID;
    }

    public class QuestionGrid : Grid
    {
        public int Question_ID;
    }
}
