/*
 * Tests Form1 by pressing its real buttons and checking the text file, the img folder, the picture
 * box and the clipboard that the clicks produce. Click starts a UI timer that answers each file
 * dialog and closes each message box while the click's modal loop runs, so the click can return.
 * The constructor resets all shared state before each test, because xUnit builds a new instance
 * for every test.
 */
namespace 图片转换
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    public class Form1Tests
    {
        /// <summary>
        /// Shared output of every form instance; a later form can read what an earlier one wrote.
        /// </summary>
        private const string TextFile = "d:/测试流.txt";
        // No extension, so Mono's file dialog makes no thumbnail of it (its thumbnail thread can
        // deadlock the Open click), and it is encoded as PNG.
        private readonly string picked = Path.GetFullPath("pick");
        /// <summary>
        /// Button2 saves its copies here; tests treat the folder's absence as proof that no copy
        /// was saved.
        /// </summary>
        private readonly string imgFolder = Path.Combine(Application.StartupPath, "img");

        public Form1Tests()
        {
            // Makes the text file's directory exist so that writing to it can succeed.
            Directory.CreateDirectory("d:");
            File.Delete(TextFile);
            if (Directory.Exists(this.imgFolder))
            {
                Directory.Delete(this.imgFolder, true);
            }
            // Later tests check for this 30 by 20 size in the displayed picture and in the saved
            // copy.
            using (Bitmap bitmap = new Bitmap(30, 20))
            {
                bitmap.Save(this.picked, ImageFormat.Bmp);
            }
        }

        /// <summary>
        /// Walks the tree depth first, yielding each control before its descendants, so controls
        /// nested inside the dialog's containers are found too.
        /// </summary>
        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in All(child))
                {
                    yield return grandchild;
                }
            }
        }

        // Clicks a button of the form; answers its file dialog with file (or Cancel when null)
        // and closes its message box. Returns whether a message box was shown.
        private static bool Click(Form1 form, string button, string file)
        {
            bool box = false;
            // A Forms timer ticks on the UI thread. PerformClick blocks inside the dialog's modal
            // loop, which keeps pumping messages, so the ticks still run there.
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                // Takes a snapshot because clicking or closing a form changes OpenForms during the
                // loop.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                {
                    if (open.Text == "Open")
                    {
                        List<Control> controls = All(open).ToList();
                        if (file != null)
                        {
                            // Takes the topmost combo box by screen position as the file name
                            // field.
                            controls.Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.PointToScreen(Point.Empty).Y).First().Text = file;
                        }
                        ((Button)controls.First(c => c is Button && c.Text == (file == null ? "Cancel" : "Open"))).PerformClick();
                    }
                    else if (open.GetType().Name == "MessageBoxForm")
                    {
                        // Stays true once any message box is seen, even if several appear in one
                        // click.
                        box = true;
                        open.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                ((Button)form.Controls[button]).PerformClick();
            }
            finally
            {
                // Stops the timer even if the click throws, so it cannot act on dialogs in a later
                // test.
                timer.Stop();
            }
            return box;
        }

        private Form1 ShowAndPick()
        {
            Form1 form = new Form1();
            form.Show();
            // A successful pick must end with a message box.
            Assert.True(Click(form, "button1", this.picked));
            return form;
        }

        [Fact]
        public void ConvertWritesBase64OfReencodedImage()
        {
            using (Form1 form = this.ShowAndPick())
            {
                // Rebuilds the expected bytes: the BMP on disk is re-encoded as PNG, matching what
                // the form writes for a name with no extension.
                MemoryStream stream = new MemoryStream();
                using (Image image = Image.FromFile(this.picked))
                {
                    image.Save(stream, ImageFormat.Png);
                }
                byte[] expected = stream.ToArray();
                Assert.Equal(Convert.ToBase64String(expected), File.ReadAllText(TextFile).Trim());
                Assert.Equal(expected, form.UTF8);
                Assert.Equal("pick", form.ImageName);
            }
        }

        [Fact]
        public void CancelledFirstPickDoesNothing()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                // Cancelling shows no message box and leaves no text file behind.
                Assert.False(Click(form, "button1", null));
                Assert.False(File.Exists(TextFile));
            }
        }

        [Fact]
        public void ImageTypeFollowsExtension()
        {
            using (Form1 form = new Form1())
            {
                // Matching ignores case, as "GIF" and "jPg" show, and both jpg and jpeg map to
                // Jpeg.
                Assert.Equal(ImageFormat.Bmp, form.getimagetype("bmp"));
                Assert.Equal(ImageFormat.Gif, form.getimagetype("GIF"));
                Assert.Equal(ImageFormat.Jpeg, form.getimagetype("jPg"));
                Assert.Equal(ImageFormat.Jpeg, form.getimagetype("jpeg"));
                Assert.Equal(ImageFormat.Png, form.getimagetype("png"));
            }
        }

        [Fact]
        public void ShowDisplaysAndSavesCopy()
        {
            using (Form1 unpicked = new Form1())
            {
                unpicked.Show();
                // Nothing written yet: shows nothing.
                Click(unpicked, "button2", null);
                using (Form1 form = this.ShowAndPick())
                {
                    // No pick in this session: shows the picture, saves no copy.
                    Click(unpicked, "button2", null);
                    Assert.Equal(new Size(30, 20), ((PictureBox)unpicked.Controls["pictureBox1"]).Image.Size);
                    Assert.False(Directory.Exists(this.imgFolder));
                    Click(form, "button2", null);
                    Assert.Equal(new Size(30, 20), ((PictureBox)form.Controls["pictureBox1"]).Image.Size);
                    // The copy is saved under the picked name, "pick", inside img.
                    using (Image copy = Image.FromFile(Path.Combine(this.imgFolder, form.ImageName)))
                    {
                        Assert.Equal(new Size(30, 20), copy.Size);
                    }
                }
            }
        }

        [Fact]
        public void CopyPutsImageOnClipboard()
        {
            using (Form1 form = this.ShowAndPick())
            {
                // No copy saved yet: copies nothing.
                Click(form, "button3", null);
                Click(form, "button2", null);
                Click(form, "button3", null);
                // Flushes the selection ownership to the X server before another client asks.
                Application.DoEvents();
                // The form owns the clipboard selection, so it must keep pumping events to answer
                // xclip. The loop waits up to 100 × 50 ms, which is 5 seconds.
                Process xclip = Process.Start(new ProcessStartInfo("xclip", "-o -selection clipboard -t TARGETS") { UseShellExecute = false, RedirectStandardOutput = true });
                for (int i = 0; i < 100 && !xclip.HasExited; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
                // A BITMAP target means an image, not text, was put on the clipboard.
                Assert.Contains("BITMAP", xclip.StandardOutput.ReadToEnd());
            }
        }
    }
}
