using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Lesenka
{
    /// <summary>
    /// Class SetFocus in form before Shown (before open), to first(0) Tab
    /// </summary>
    public class MyTabControl
    {
        /// <summary>
        /// Weights 0.3, 0.59 and 0.11 sum to 1, so white stays white; alpha passes through
        /// unchanged.
        /// </summary>
        private Bitmap MakeGray(Image original)
        {
            if (original == null) return null;
            //create a blank bitmap the same size as original
            Bitmap newBitmap = new Bitmap(original.Width, original.Height);


            //get a graphics object from the new image
            Graphics g = Graphics.FromImage(newBitmap);


            //create the grayscale ColorMatrix
            ColorMatrix colorMatrix = new ColorMatrix(
                new[]
                {
                    new float[] {.3f, .3f, .3f, 0, 0},
                    new float[] {.59f, .59f, .59f, 0, 0},
                    new float[] {.11f, .11f, .11f, 0, 0},
                    new float[] {0, 0, 0, 1, 0},
                    new float[] {0, 0, 0, 0, 1}
                });

            //create some image attributes
            ImageAttributes attributes = new ImageAttributes();

            //set the color matrix attribute
            attributes.SetColorMatrix(colorMatrix);

            //draw the original image on the new image
            //using the grayscale color matrix
            g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
                0, 0, original.Width, original.Height,
                GraphicsUnit.Pixel, attributes);

            //dispose the Graphics object and the attributes
            g.Dispose();
            attributes.Dispose();
            return newBitmap;
        }

        /// <summary>
        /// TabControl imitation
        /// </summary>
        public struct MyTabStruct
        {
            /// <summary> Tab </summary>
            public Panel Panel;
            /// <summary>Button Image</summary>
            public Bitmap Image1;
            /// <summary> Button </summary>
            public Button But;
            /// <summary> if uses -> UseBackColor == true </summary>
            public bool UseBackColor;
            /// <summary> CheckBox on form: controls "But" visibility </summary>
            public CheckBox Check;
        }

        private MyTabStruct[] _myTabStructs;
        private readonly Form _hostForm;
        /// <summary>
        /// Set in MyTabStruct not null for Tabs panels
        /// </summary>
        /// <param name="selStruct"></param>
        public MyTabControl(MyTabStruct selStruct)
        {
            // The first struct is the initially selected tab; it is stored before
            // CheckCheckedChanged runs so the loop there can find its checkbox.
            _myTabStructs = new MyTabStruct[] {selStruct};

            selStruct.Panel.Dock = DockStyle.Fill;
            selStruct.Panel.Visible = true;

            selStruct.But.ForeColor = Color.Red;
            selStruct.But.BackgroundImage = selStruct.Image1;


            if (selStruct.Check != null)
            {
                selStruct.Check.CheckedChanged += CheckCheckedChanged;
                // Called once by hand so the button's visibility matches the checkbox state before
                // any user change.
                CheckCheckedChanged(selStruct.Check, new System.EventArgs());
            }

            // The form is looked up once, so the first panel must already sit on its form when
            // this runs; a panel not yet added gives null and ButGotFocus then fails on
            // SuspendLayout.
            _hostForm = _myTabStructs[0].Panel.FindForm();
            _myTabStructs[0].But.GotFocus += ButGotFocus;
        }

        void CheckCheckedChanged(object sender, System.EventArgs e)
        {
            foreach(MyTabStruct s in _myTabStructs)
            {
                if (s.Check != null && s.Check.Equals(sender))
                {
                    s.But.Visible = ((CheckBox) sender).Checked;
                    // Hiding the button of the tab now on show would leave no way back to it, so
                    // selection falls to the first tab. The first tab's own checkbox is not
                    // guarded: unchecking it hides that button yet keeps its panel selected.
                    if (!s.But.Visible && s.Panel.Visible) ButGotFocus(_myTabStructs[0].But, new System.EventArgs());

                }
            }
        }

        void ButGotFocus(object sender, System.EventArgs e)
        {
            // Layout is held until all panels are switched, so the form does not reflow once per
            // tab.
            _hostForm.SuspendLayout();
            foreach (var s in _myTabStructs)
            {
                // A gray bitmap made here before is disposed as it is replaced.
                if (s.But.BackgroundImage != s.Image1) s.But.BackgroundImage?.Dispose();
                // Buttons are matched by reference, so a sender not in the array leaves every
                // panel hidden and every button gray.
                if (s.But.Equals(sender))
                {
                    s.Panel.Visible = true;
                    s.But.ForeColor = Color.Red;
                    s.But.BackgroundImage = s.Image1;
                    if (s.UseBackColor)
                    {
                        s.But.BackColor = Color.Yellow;
                    }
                }
                else
                {
                    s.Panel.Visible = false;
                    s.But.ForeColor = Color.Black;
                    // A new grayed bitmap is made on every focus change for each unselected tab;
                    // MakeGray returns null when Image1 is null, which clears the image.
                    s.But.BackgroundImage = MakeGray(s.Image1);
                    if (s.UseBackColor)
                    {
                        s.But.BackColor = Color.Silver;
                    }
                }
            }
            _hostForm.ResumeLayout();
        }

        /// <summary>
        /// Add Tab to TabControl(MyTabControl) = on panel from MyTab Struct
        /// ! to first show of form ONLY
        /// </summary>
        /// <param name="addStruct"></param>
        public void MyTabControlAdd(MyTabStruct addStruct)
        {

            // The array grows by one on each add, copying the old entries; order of adding is the
            // order scanned on focus.
            MyTabStruct[] myTabStructs = new MyTabStruct[_myTabStructs.Length+1];
            for (int i = 0; i < myTabStructs.Length-1; i++)
            {
                myTabStructs[i] = _myTabStructs[i];
            }
            myTabStructs[myTabStructs.Length - 1] = addStruct;
            _myTabStructs = myTabStructs;

            addStruct.But.GotFocus += ButGotFocus;
            
            // Added tabs start hidden and gray; only the constructor's tab starts selected.
            addStruct.Panel.Visible = false;
            addStruct.Panel.Dock = DockStyle.Fill;
            addStruct.But.BackgroundImage = MakeGray(addStruct.Image1);

            if (addStruct.Check != null)
            {
                addStruct.Check.CheckedChanged += CheckCheckedChanged;
                CheckCheckedChanged(addStruct.Check, new System.EventArgs());
            }
        }

        /// <summary>
        /// Fires GotFocus event for button
        /// </summary>
        /// <param name="button"></param>
        public void SetFocus(Button button )
        {
            ButGotFocus(button, new System.EventArgs());
        }
    }
}
