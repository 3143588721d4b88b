/*
 * Round-trips a picked image through a Base64 text file on the D drive. Picking a file re-encodes
 * the image in a format chosen from its extension, writes it out as Base64 and records the file
 * name in ImageName. The second button decodes that text, shows the image and saves a copy under
 * that name in the img folder beside the executable. The third button puts that saved copy on the
 * clipboard, so the buttons give results only when used in order.
 */
namespace 图片转换
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Forms;

    public class Form1 : Form
    {
        private Button button1;
        private Button button2;
        private Button button3;
        private PictureBox pictureBox1;
        private string FilePath;
        private string FileExtension;
        /// <summary>
        /// Holds the encoded image bytes from the last pick, not text.
        /// </summary>
        public byte[] UTF8;
        private Container components = null;
        /// <summary>
        /// Stays empty until a pick, so the second button saves nothing and the third finds no file
        /// until then.
        /// </summary>
        public string ImageName = string.Empty;

        public Form1()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.button2 = new Button();
            this.button3 = new Button();
            this.pictureBox1 = new PictureBox();
            base.SuspendLayout();
            this.button1.Location = new Point(0x86, 20);
            this.button1.Name = "button1";
            this.button1.Size = new Size(0x7c, 0x16);
            this.button1.TabIndex = 0;
            this.button1.Text = "选择图片";
            this.button1.Click += new EventHandler(this.button1_Click);
            this.button2.Location = new Point(0x16c, 20);
            this.button2.Name = "button2";
            this.button2.Size = new Size(130, 0x16);
            this.button2.TabIndex = 1;
            this.button2.Text = "显示图象";
            this.button2.Click += new EventHandler(this.button2_Click);
            this.button3.Location = new Point(0x212, 20);
            this.button3.Name = "button3";
            this.button3.Size = new Size(130, 0x16);
            this.button3.TabIndex = 3;
            this.button3.Text = "复制图片";
            this.button3.Click += new EventHandler(this.button3_Click);
            this.pictureBox1.Location = new Point(20, 70);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(660, 390);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.AutoScaleBaseSize = new Size(6, 14);
            base.ClientSize = new Size(708, 0x1e1);
            base.Controls.Add(this.pictureBox1);
            base.Controls.Add(this.button3);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.button1);
            base.Name = "Form1";
            this.Text = "Form1";
            base.ResumeLayout(false);
        }

        [STAThread]
        private static void Main()
        {
            Application.Run(new Form1());
        }

        private void button1_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.FilePath = dialog.FileName.ToString();
                this.FileExtension = Path.GetExtension(this.FilePath).TrimStart('.');
                // With no separator, LastIndexOf gives -1 and the whole path is kept;
                // "C:\pics\a.jpg" gives "a.jpg".
                int index = this.FilePath.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                this.ImageName = this.FilePath.Substring(index);
            }
            // A cancelled dialog leaves FilePath from an earlier pick, so that earlier file is
            // processed again.
            if (string.IsNullOrEmpty(this.FilePath))
            {
                return;
            }
            Image image = Image.FromFile(this.FilePath);
            MemoryStream stream = new MemoryStream();
            // The extension picks the encoder, so "jpeg" saves as Jpeg and a file without an
            // extension saves as Png.
            image.Save(stream, this.getimagetype(this.FileExtension));
            image.Dispose();
            byte[] buffer = stream.ToArray();
            this.UTF8 = buffer;
            string str = Convert.ToBase64String(buffer);
            StreamWriter writer = new StreamWriter(@"d://测试流.txt", false, System.Text.Encoding.UTF8, 0x80);
            writer.WriteLine(str);
            writer.Close();
            MessageBox.Show(@"成功保存！--d://测试流.txt");
        }

        public System.Drawing.Imaging.ImageFormat getimagetype(string extension)
        {
            switch (extension.ToUpper())
            {
                case "BMP":
                    return System.Drawing.Imaging.ImageFormat.Bmp;

                case "GIF":
                    return System.Drawing.Imaging.ImageFormat.Gif;

                case "JPG":
                case "JPEG":
                    return System.Drawing.Imaging.ImageFormat.Jpeg;
            }
            // Any extension other than BMP, GIF, JPG or JPEG (for example PNG) ends up here.
            return System.Drawing.Imaging.ImageFormat.Png;
        }
        
        private void button2_Click(object sender, EventArgs e)
        {
            string s;
            // Reads the file written by button1_Click; does nothing if that file is missing.
            if (!File.Exists(@"d://测试流.txt"))
            {
                return;
            }
            StreamReader sr = new StreamReader(@"d://测试流.txt", System.Text.Encoding.UTF8, true, 0x80);
            s = sr.ReadToEnd();
            sr.Close();
            MemoryStream m = new MemoryStream(Convert.FromBase64String(s));
            // The Bitmap keeps using the stream, so it is not disposed; the rewind below lets a
            // second Bitmap decode from the start.
            this.pictureBox1.Image = new Bitmap(m);
            m.Position = 0;
            Bitmap img = new Bitmap(m);
            // Saved under the file name of the last picked file, so this works only after a pick
            // in this session; the img folder is made when it is missing.
            string showP = Path.Combine(Application.StartupPath, "img", this.ImageName);
            if (this.ImageName.Length > 0)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(showP));
                img.Save(showP);
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            string path = Path.Combine(Application.StartupPath, "img", this.ImageName);
            if (!File.Exists(path))
            {
                return;
            }
            // Loading from copied bytes leaves the file unlocked, so the second button can
            // overwrite it later.
            Image img = Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
            Clipboard.SetDataObject(img);
        }
    }
}
