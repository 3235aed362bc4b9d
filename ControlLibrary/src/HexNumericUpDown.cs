/*
 * A NumericUpDown that, in Hexadecimal mode, shows its value through a settable format string;
 * changing the format redraws the text at once.
 */
namespace ControlLibrary
{
    public class HexNumericUpDown : System.Windows.Forms.NumericUpDown
    {
        private string hexFormat = @"0x{0:X4}";
        public string HexFormat
        {
            get { return hexFormat; }
            set
            {
                hexFormat = value;
                UpdateEditText();
            }
        }

        protected override void UpdateEditText()
        {
            // The decimal Value is cast to int, dropping any fraction, so the default format turns
            // 255 into "0x00FF".
            if (Hexadecimal) Text = string.Format(hexFormat, (int)Value);
            else            base.UpdateEditText();
        }
    }
}
