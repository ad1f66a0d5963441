using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Rock_On;

//libgdiplus と fontconfig は並列に呼べない
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace csv2x.Tests
{
    static class test_files
    {
        public static string new_directory()
        {
            string directory = Path.Combine(Path.GetTempPath(), "csv2x-" + Guid.NewGuid());
            Directory.CreateDirectory(directory);
            return directory;
        }
        //黒、赤、青の3画素
        public static void write_bitmap(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap bmp = new Bitmap(3, 1, PixelFormat.Format24bppRgb))
            {
                bmp.SetPixel(1, 0, Color.Red);
                bmp.SetPixel(2, 0, Color.Blue);
                bmp.Save(path, ImageFormat.Bmp);
            }
        }
        public static int alpha(string png, int x)
        {
            using (Bitmap bmp = new Bitmap(png))
            {
                return bmp.GetPixel(x, 0).A;
            }
        }
        public static string convert(string source, string out_directory)
        {
            TextBox log = new TextBox();
            log.Multiline = true;
            new xfile(source, log).generate(E_MESH_BUILDER_XFILE_TYPE.TEXT, out_directory);
            return log.Text;
        }
        public static XFile read(string x_file)
        {
            XFileManager manager = new XFileManager();
            manager.RegisterDefaultTemplates();
            return manager.FromFile(x_file);
        }
        public static XFileData child(XFile parent, Guid type, int n = 0)
        {
            for (int i = 0; i < parent.NumberChildren; i++)
            {
                if (parent.GetChild(i).Type == type && n-- == 0) { return parent.GetChild(i); }
            }
            return null;
        }
        public static BinaryReader data(XFileData data)
        {
            return new BinaryReader(data.Lock());
        }
        public static float[] floats(BinaryReader r, int count)
        {
            float[] f = new float[count];
            for (int i = 0; i < count; i++) { f[i] = r.ReadSingle(); }
            return f;
        }
        public static double[] round(float[] f)
        {
            return Array.ConvertAll(f, x => Math.Round(x, 4));
        }
    }
}
