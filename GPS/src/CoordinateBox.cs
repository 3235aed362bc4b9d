/*
 * A text box that holds one latitude or longitude, parses what the user types and rewrites it in
 * one fixed form. Each coordinate system maps to a converter in the converters dictionary, and the
 * constructor adds one only for DegreeDecimalMinutes, so in any other system the text is neither
 * checked nor rewritten. On Validating, the active converter parses the text. On success its value
 * becomes currentValue and the text is replaced by the converter's formatted string; on failure
 * the event is cancelled. Setting Type, Value or System pushes direction and currentValue into the
 * converter and rewrites Text from it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Drawing.Design;

namespace GPS
{
    class CoordinateBox : TextBox
    {
        /// <summary>
        /// None (-1) has no converter, so a box in that system leaves its text unchecked and
        /// unformatted.
        /// </summary>
        public enum CoordinateSystem 
        {
            None = -1,
            DegreeDecimalMinutes,
            DegreeMinuteSecond,
            DecimalDegrees,
            UTM
        }

        /// <summary>
        /// The value is used as an index into a converter's masks array, so LATITUDE must stay 0
        /// and LONGITUDE 1.
        /// </summary>
        public enum CoordinateType
        {
            LATITUDE,
            LONGITUDE
        }

        /// <summary>
        /// Degrees, whole minutes and ten-thousandths of a minute, plus the hemisphere, where
        /// posDir true means N for latitude or E for longitude. The fields are public so a
        /// converter can parse straight into them with out arguments, and ExpandableObjectConverter
        /// lets a property grid expand the struct.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public struct DecimalMinutesData 
        {
            public int degree, min, decMin;
            public bool posDir;

            public int Degree
            {
                get { return degree; }
            }

            public int Min
            {
                get { return min; }
            }

            public int DecMin
            {
                get { return decMin; }
            }

            /// <summary>
            /// lat picks the N/S pair and otherwise E/W is used; for example, posDir false with lat
            /// false gives 'W'.
            /// </summary>
            public Char GetQuad(bool lat) 
            {
                return lat ?
                    posDir ? 'N' :
                                   'S' :
                            posDir ? 'E' :
                                        'W';
            }

            public DecimalMinutesData(int degree, int min, int decMin, bool posDir)
            {
                this.degree = degree;
                this.min = min;
                this.decMin = decMin;
                this.posDir = posDir;
            }
        }

        /// <summary>
        /// Contract for one coordinate system. Validate parses text into Value, SetValue
        /// range-checks numbers before storing them, ToString formats Value, and Direction selects
        /// the latitude or longitude rules.
        /// </summary>
        public interface ICoordinateConverter
        {
            CoordinateType Direction { get;  set; }
            Boolean Validate(String str);
            Boolean GetValue(out int degree, out int min, out int decMin, out Boolean posDir);
            Boolean SetValue(int degree, int min, int decMin, Boolean posDir);
            DecimalMinutesData Value { get; set; }

            String ToString();
        }

        private class DegreeDecimalMinutesConv : ICoordinateConverter
        {
            private CoordinateType direction;
            public CoordinateType Direction
            {
                get { return direction; }
                set { direction = value; }
            }

            /// <summary>
            /// min must be 0–59 and decMin 0–9999. A degree of 90 passes for latitude but 91 does
            /// not. posDir is not checked.
            /// </summary>
            private Boolean Validate(int degree, int min, int decMin)
            {
                // Degrees go up to 90 for latitude and up to 180 for longitude.
                int maxDegree = direction == CoordinateType.LONGITUDE ? 180 : 90;
                return (degree <= maxDegree && degree >= 0 && min < 60 && min >= 0 && decMin < 10000 && decMin >= 0);
            }

            private Boolean Validate(DecimalMinutesData d)
            {
                return Validate(d.degree, d.min, d.decMin);
            }

            public DecimalMinutesData Value
            {
                get { return data; }
                // The setter goes through SetValue, so an out-of-range value leaves the stored
                // data unchanged without any error.
                set { SetValue(value.degree, value.min, value.decMin, value.posDir); }
            }


            /// <summary>
            /// Parses into a copy that becomes the stored value only when the whole text is valid.
            /// valid is cleared first, so GetValue reports false after a failed match.
            /// </summary>
            public Boolean Validate(String str)
            {
                valid = false;
                // Direction selects the latitude or longitude pattern, and Match uses the first
                // matching run found anywhere in the text.
                Regex r = new Regex(masks[(int) this.Direction]);
                Match m = r.Match(str);

                if (m.Success)
                {
                    DecimalMinutesData d = data;
                    if (!Int32.TryParse(m.Groups[1].Value, out d.degree))
                        return false;

                    if (!Int32.TryParse(m.Groups[2].Value, out d.min))
                        return false;

                    // Digits after the point are ten-thousandths of a minute, so "5.3" gives
                    // decMin 3000 and is shown as 5.3000; more than four digits are rejected.
                    if (!Int32.TryParse(m.Groups[3].Value.PadRight(4, '0'), out d.decMin))
                        return false;

                    // Group 4 captures a single letter from the pattern's hemisphere class, so its
                    // first character is the whole letter.
                    char quad = m.Groups[4].Value[0];
                    if (Direction == CoordinateType.LATITUDE)
                    {
                        if (quad == 'N')
                            d.posDir = true;
                        else if (quad == 'S')
                            d.posDir = false;
                        else
                            return false;
                    }
                    else
                    {
                        if (quad == 'E')
                            d.posDir = true;
                        else if (quad == 'W')
                            d.posDir = false;
                        else
                            return false;
                    }

                    // The range is checked after parsing. For example, "95° 10.5'N" matches the
                    // latitude pattern but fails here because latitude stops at 90.
                    if (!Validate(d))
                        return false;

                    data = d;

                    valid = true;
                    return true;
                }
                return false;
            }

            public override String ToString()
            {
                // degree 12, min 5, decMin 3000 and posDir true give "12° 5.3000'N" for latitude,
                // and D4 pads a decMin of 30 to ".0030". The output matches the converter's own
                // pattern, so the text it writes parses back through Validate.
                return String.Format("{0:D}° {1:D}.{2:D4}'{3}", 
                                     data.degree, data.min, data.decMin, 
                                     data.GetQuad(Direction==CoordinateType.LATITUDE));
                       
            }

            /// <summary>
            /// The stored data is copied out every time. The result only tells whether the last
            /// Validate(String) call succeeded, and SetValue does not change it.
            /// </summary>
            public Boolean GetValue(out int degree, out int min, out int decMin, out Boolean posDir)
            {
                degree = data.degree;
                min = data.min;
                decMin = data.decMin;
                posDir = data.posDir;

                return valid;
            }

            /// <summary>
            /// When the range check fails, it returns false and keeps the old data.
            /// </summary>
            public Boolean SetValue(int degree, int min, int decMin, Boolean posDir)
            {
                if (Validate(degree, min, decMin))
                {
                    data.degree = degree;
                    data.min = min;
                    data.decMin = decMin;
                    data.posDir = posDir;
                    return true;
                }
                return false;
            }

            private DecimalMinutesData data = new DecimalMinutesData();
            private Boolean valid = false;
            /// <summary>
            /// Indexed by Direction, with 0 for latitude and 1 for longitude. The groups are
            /// degrees, whole minutes, the digits after the point and the hemisphere letter. The
            /// separator after degrees may be a space or the degree sign.
            /// </summary>
            private String[] masks = new String[]{
                                                    "(\\d+)\\s*[ \\xB0]\\s*(\\d+)\\.(\\d+)\\s*[ ']?\\s*([NS])",
                                                    "(\\d+)\\s*[ \\xB0]\\s*(\\d+)\\.(\\d+)\\s*[ ']?\\s*([EW])"
                                                 };
        }

        #region Coordinate masks
        const String DegDecMinMask = "#0° #0.0000\'L";
        const String DegMinSecMask = "#0° #0\'#0.0000\"L";

        static String[,] systemMasks = new String[,] {
                                                    { /*Latitude*/  "(\\d+)\\s*[ \\xB0]\\s*(\\d+)\\.(\\d+)\\s*[ ']?\\s*([NS])",
                                                      /*Longitude*/ "(\\d+)\\s*[ \\xB0]\\s*(\\d+)\\.(\\d+)\\s*[ ']?\\s*([EW])" },
                                                    { /*Latitude*/  "(\\d+)\\s*[ \\xB0]\\s*(\\d+)\\s*[ ']\\s*(\\d+)\\s*[ \"]\\s*([NS])",
                                                      /*Longitude*/ "(\\d+)\\s*[ \\xB0]\\s*(\\d+)\\s*[ ']\\s*(\\d+)\\s*[ \"]\\s*([EW])" },
                                                    { "", "" },
                                                    { "", "" }
                                                                };
#endregion

        /// <summary>
        /// It starts as None so that the constructor's UpdateSystem call does not return early for
        /// any real system and always writes the first text.
        /// </summary>
        CoordinateSystem currentSystem = CoordinateSystem.None;
        CoordinateType direction = CoordinateType.LATITUDE;

        Dictionary<CoordinateSystem, ICoordinateConverter> converters = new Dictionary<CoordinateSystem,ICoordinateConverter>();
        /// <summary>
        /// The box's own copy of the coordinate, reset to whatever the converter accepted each time
        /// the text is written.
        /// </summary>
        DecimalMinutesData currentValue = new DecimalMinutesData();

        public CoordinateBox()
            : this(CoordinateSystem.DegreeDecimalMinutes) { }

        public CoordinateBox(CoordinateSystem system)
        {
            this.Validating += text_validating;

            if (this.DesignMode)
            {
                this.TextChanged += CoordinateBox_TextChanged;
            }

            // The converter must be registered before UpdateSystem, which needs it to write the
            // first text. With a zeroed value and latitude, the box starts as "0° 0.0000'N".
            converters.Add(CoordinateSystem.DegreeDecimalMinutes, new DegreeDecimalMinutesConv());
 
            this.CausesValidation = true;

            UpdateSystem(system);
        }

        void CoordinateBox_TextChanged(object sender, EventArgs e)
        {
            // It runs the same check as Validating, but the cancel flag is thrown away.
            text_validating(this, new CancelEventArgs());
        }

        public CoordinateSystem System
        {
            get { return currentSystem; }
            set { UpdateSystem(value); }
        }

        public CoordinateType Type 
        {
            get { return this.direction; }
            set 
            {
                // Changing the direction reformats the stored value; for example, posDir true
                // turns from N to E.
                this.direction = value;
                updateText();
            }
        }

        public DecimalMinutesData Value
        {
            get { return currentValue; }
            set
            {
                currentValue = value;
                updateText();
            }
        }

        void updateText()
        {
            if (converters.ContainsKey(currentSystem))
            {
                // Direction must be set before Value, because SetValue range-checks by direction.
                converters[currentSystem].Direction = direction;
                converters[currentSystem].Value=currentValue;
                // A value the converter rejects is dropped, so Value matches the text shown.
                currentValue = converters[currentSystem].Value;
                this.CausesValidation = false;
                this.Text = converters[currentSystem].ToString();
                this.CausesValidation = true;
            }
        }

        void UpdateSystem(CoordinateSystem system)
        {
            // When the system is unchanged, there is nothing to reformat.
            if (currentSystem == system)
                return;

            // The value is carried out of the old converter before switching. For None, or a
            // system without a converter, currentValue is kept and updateText leaves the text
            // alone.
            if (converters.ContainsKey(currentSystem))
            {
                currentValue = converters[currentSystem].Value;
            }

            currentSystem = system;
            updateText();
        }

        private void text_validating(object sender, CancelEventArgs e)
        {
            // Both callers pass this box as the sender, so the cast holds.
            TextBox t = (TextBox) sender;

            
            if (converters.ContainsKey(currentSystem))
            {
                ICoordinateConverter cc = converters[currentSystem];
                // On success the parsed value is adopted and the text is normalised; for example,
                // "12 5.3 N" becomes "12° 5.3000'N".
                if (cc.Validate(t.Text))
                {
                    currentValue = cc.Value;
                    this.CausesValidation = false;
                    t.Text = cc.ToString();
                    this.CausesValidation = true;
                }
                else {
                    // Cancelling Validating keeps the focus in the box until the text parses.
                    e.Cancel = true;
                }
            }
        }
    }
}
