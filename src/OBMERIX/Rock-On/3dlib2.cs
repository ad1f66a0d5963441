/*
 * Static helpers that feed geometry into a mesh_builder. Cube and Cylinder add their vertices
 * first and then faces that name those vertices by the literal indices 0 upward, in the order
 * added here. AddFace and AddFace2 narrow int index lists to short before handing them on.
 * CreateColorArgb packs colour parts into one ARGB integer.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

/* ※C#でDirectXを利用するには、プロジェクトの参照に
 * 「Microsoft.DirectX」
 * 「Microsoft.DirectX.Direct3D」
 * 「Microsoft.DirectX.Direct3DX」
 * の三つを追加する必要があります。
 */

namespace Rock_On
{
    public class McD3dLib
    {
        //面を貼るための関数
        public static int AddFace(ref mesh_builder mb, params int[] vt)
        {
            // Each index is cast to short; in the default unchecked context a value above 32767
            // wraps, so indices must stay in short range. The returned 0 carries no status.
            short[] sh = new short[vt.Length];
            for (int i = 0; i < vt.Length; i++) { sh[i] = (short)vt[i]; }

            mb.add_face(sh);
            return 0;
        }
        //面を貼るための関数（反時計回り）
        public static int AddFace2(ref mesh_builder mb, params int[] vt)
        {
            // Same narrowing as AddFace; only the builder call differs (add_face2).
            short[] sh = new short[vt.Length];
            for (int i = 0; i < vt.Length; i++) { sh[i] = (short)vt[i]; }

            mb.add_face2(sh);
            return 0;
        }



        //直方体（原点で交わる辺を平行移動させてやると配置は調整しやすい）
        //r1～r3は対応する位置の長さの半分です
        public static void Cube(ref mesh_builder mb, float r1, float r2, float r3)
        {
            // A zero half-length copies r1: Cube(mb, 1, 0, 0) gives a 2×2×2 cube, and Cube(mb, 1,
            // 2, 0) gives a 2×4×2 box.
            if (r2 == 0) { r2 = r1; }
            if (r3 == 0) { r3 = r1; }

            // Vertices 0–3 lie at z = -r3 and 4–7 at z = +r3 in the same corner order, so vertex
            // k+4 sits behind vertex k; the faces below depend on this numbering.
            mb.add_vertex(r1, r2, -r3);
            mb.add_vertex(r1, -r2, -r3);
            mb.add_vertex(-r1, -r2, -r3);
            mb.add_vertex(-r1, r2, -r3);
            mb.add_vertex(r1, r2, r3);
            mb.add_vertex(r1, -r2, r3);
            mb.add_vertex(-r1, -r2, r3);
            mb.add_vertex(-r1, r2, r3);

            // Six quads: -z side, -x side (3,2,6,7), +z side, +x side (4,5,1,0), +y side (0,3,7,4)
            // and -y side (1,5,6,2).
            AddFace(ref mb, 0, 1, 2, 3);
            AddFace(ref mb, 3, 2, 6, 7);
            AddFace(ref mb, 7, 6, 5, 4);
            AddFace(ref mb, 4, 5, 1, 0);
            AddFace(ref mb, 0, 3, 7, 4);
            AddFace(ref mb, 1, 5, 6, 2);
        }
        //円筒、円錐台、円錐
        //nは多角形の角数にに対応。多いほどシリンダーになる
        //r1は上部の半径、r2は下部の半径、hは高さ
        public static void Cylinder(ref mesh_builder mb, int n, float r1, float r2, float h)
        {
            int i, j;
            short[] sh;
            // Any n of 3 or less becomes 6, so the fewest sides kept is 4.
            if (n <= 3) { n = 6; }
            // With both radii zero nothing is added.
            if (r1 != 0 || r2 != 0)
            {
                float R = Math.Abs(r1);
                float r = Math.Abs(r2);
                // A zero radius is nudged to 0.00001 so a cone tip is still a tiny ring of n
                // separate vertices and each side keeps four corners.
                if (R == 0) { R = 0.00001f; }
                if (r == 0) { r = 0.00001f; }
                float c = 0;
                float s = 0;
                for (i = 0; i < n; i++)
                {
                    c = (float)Math.Cos((float)i / n * 2.0f * Math.PI);
                    s = (float)Math.Sin((float)i / n * 2.0f * Math.PI);
                    // Top ring at even indices 2i (y = +h/2), bottom ring at odd indices 2i+1 (y =
                    // -h/2); for n = 6, i = 1 sits at 60°.
                    mb.add_vertex(R * c, +h / 2.0f, R * s);
                    mb.add_vertex(r * c, -h / 2.0f, r * s);
                }
                for (i = 0; i < n; i++)
                {
                    // j wraps to 0 on the last side: for n = 6, i = 5 gives the quad 11, 10, 0, 1.
                    j = (i + 1) % n;
                    sh = new short[4] { (short)(2 * i + 1), (short)(2 * i), (short)(2 * j), (short)(2 * j + 1) };
                    mb.add_face(sh);
                }
                // Caps test the signed radii, so a negative radius shapes its ring by absolute
                // value but leaves that end open.
                if (r1 > 0)//上向きの面があるなら
                {
                    sh = new short[n];
                    // For n = 4 this fills 0, 2, 4, 6 and the reverse gives 6, 4, 2, 0, opposite
                    // in order to the bottom cap's 1, 3, 5, 7.
                    for (j = n - 1; j > 0; j--) { sh[j] = (short)(2 * j); } //反時計回りで0を含む配列を作成する
                    sh[0] = 0;
                    Array.Reverse(sh);                                   //時計回りに並び替え
                    mb.add_face(sh);
                }
                if (r2 > 0)//下向きの面があるなら
                {
                    sh = new short[n];
                    for (j = 0; j < n; j++) { sh[j] = (short)(2 * j + 1); }
                    mb.add_face(sh);
                }
                mb.generate_normals(true);//この操作は必須

            }
        }
        //回転させる関数
        public static void Rotate(ref mesh_builder mb, float ax, float ay, float az, float theta)
        {
            if (theta != 0)
            {
                mb.rotate(ax, ay, az, theta);
            }
        }

        //Color構造体に代入できる整数値を得る
        public static int CreateColorArgb(int red, int green, int blue)
        {
            // Color.FromArgb throws ArgumentException for parts outside 0–255; this overload gives
            // alpha 255.
            return System.Drawing.Color.FromArgb(red, green, blue).ToArgb();
        }
        public static int CreateColorArgb(int alpha, int red, int green, int blue)
        {
            return System.Drawing.Color.FromArgb(alpha, red, green, blue).ToArgb();
        }
    }
}
