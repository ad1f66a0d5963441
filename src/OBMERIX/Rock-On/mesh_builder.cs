using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Microsoft.DirectX.Direct3D;

namespace Rock_On
{
    public enum E_MESH_BUILDER_XFILE_TYPE
    {
        TEXT,
    }

    public class mesh_builder
    {
        class part
        {
            public int m_first_vertex;
            public int m_color = Color.White.ToArgb();
            public string m_texture;
            public int? m_transparent_color;
            public bool m_smooth;
        }

        List<part> m_parts = new List<part>();
        List<float[]> m_vertices = new List<float[]>();
        List<float[]> m_texture_coordinates = new List<float[]>();
        List<int> m_indices = new List<int>();
        List<int> m_triangle_parts = new List<int>();

        part current { get { return m_parts[m_parts.Count - 1]; } }

        public void create_mesh_builder()
        {
            part p = new part();
            p.m_first_vertex = m_vertices.Count;
            m_parts.Add(p);
        }
        public void add_vertex(float x, float y, float z)
        {
            m_vertices.Add(new float[] { x, y, z });
            m_texture_coordinates.Add(new float[2]);
        }
        //時計回りの多角形を三角形の扇にする
        public void add_face(short[] vertices)
        {
            for (int i = 1; i + 1 < vertices.Length; i++)
            {
                m_indices.Add(current.m_first_vertex + vertices[0]);
                m_indices.Add(current.m_first_vertex + vertices[i]);
                m_indices.Add(current.m_first_vertex + vertices[i + 1]);
                m_triangle_parts.Add(m_parts.Count - 1);
            }
        }
        public void add_face2(short[] vertices)
        {
            add_face(vertices);
            short[] reversed = (short[])vertices.Clone();
            Array.Reverse(reversed);
            add_face(reversed);
        }
        public void translate(float x, float y, float z)
        {
            for (int i = current.m_first_vertex; i < m_vertices.Count; i++)
            {
                m_vertices[i][0] += x;
                m_vertices[i][1] += y;
                m_vertices[i][2] += z;
            }
        }
        public void rotate(float ax, float ay, float az, float theta)
        {
            float[] k = normalize(new float[] { ax, ay, az });
            float c = (float)Math.Cos(theta);
            float s = (float)Math.Sin(theta);
            for (int i = current.m_first_vertex; i < m_vertices.Count; i++)
            {
                float[] v = m_vertices[i];
                float[] kv = cross(k, v);
                float kd = (k[0] * v[0] + k[1] * v[1] + k[2] * v[2]) * (1 - c);
                m_vertices[i] = new float[] { v[0] * c + kv[0] * s + k[0] * kd, v[1] * c + kv[1] * s + k[1] * kd, v[2] * c + kv[2] * s + k[2] * kd };
            }
        }
        public void set_color(int argb)
        {
            current.m_color = argb;
        }
        public void set_texture(string path)
        {
            current.m_texture = path;
        }
        public void set_texture_transparent(int argb)
        {
            current.m_transparent_color = argb;
        }
        public void set_texture_coordinates(short vertex, float u, float v)
        {
            m_texture_coordinates[current.m_first_vertex + vertex] = new float[] { u, v };
        }
        public void generate_normals(bool smooth)
        {
            current.m_smooth = smooth;
        }
        public int get_vertex_count()
        {
            return m_vertices.Count;
        }
        public int get_index_count()
        {
            return m_indices.Count;
        }

        public void generate_model(string file_name, string out_directory, E_MESH_BUILDER_XFILE_TYPE type)
        {
            int vertex_count = m_vertices.Count;
            int triangle_count = m_triangle_parts.Count;
            //法線は頂点ごと(滑らか)の後に面ごと(平ら)を並べる
            float[][] normals = new float[vertex_count + triangle_count][];
            for (int i = 0; i < vertex_count; i++) { normals[i] = new float[3]; }
            for (int t = 0; t < triangle_count; t++)
            {
                float[] v0 = m_vertices[m_indices[3 * t]];
                float[] v1 = m_vertices[m_indices[3 * t + 1]];
                float[] v2 = m_vertices[m_indices[3 * t + 2]];
                float[] n = normalize(cross(new float[] { v1[0] - v0[0], v1[1] - v0[1], v1[2] - v0[2] }, new float[] { v2[0] - v0[0], v2[1] - v0[1], v2[2] - v0[2] }));
                normals[vertex_count + t] = n;
                for (int j = 0; j < 3; j++)
                {
                    float[] sum = normals[m_indices[3 * t + j]];
                    for (int a = 0; a < 3; a++) { sum[a] += n[a]; }
                }
            }
            for (int i = 0; i < vertex_count; i++) { normals[i] = normalize(normals[i]); }

            XFileManager xfile_manager = new XFileManager();
            xfile_manager.RegisterDefaultTemplates();
            XFileSaveObject save_object = xfile_manager.CreateSaveObject(Path.Combine(out_directory, file_name), XFileFormat.Text);
            XFileSaveData mesh = save_object.AddDataObject(XFileGuid.Mesh, string.Empty, Guid.Empty, pack(w =>
            {
                write_vectors(w, m_vertices);
                w.Write(triangle_count);
                for (int i = 0; i < m_indices.Count; i++)
                {
                    if (i % 3 == 0) { w.Write(3); }
                    w.Write(m_indices[i]);
                }
            }));
            mesh.AddDataObject(XFileGuid.MeshNormals, string.Empty, Guid.Empty, pack(w =>
            {
                write_vectors(w, normals);
                w.Write(triangle_count);
                for (int i = 0; i < m_indices.Count; i++)
                {
                    if (i % 3 == 0) { w.Write(3); }
                    w.Write(m_parts[m_triangle_parts[i / 3]].m_smooth ? m_indices[i] : vertex_count + i / 3);
                }
            }));
            mesh.AddDataObject(XFileGuid.MeshTextureCoords, string.Empty, Guid.Empty, pack(w => write_vectors(w, m_texture_coordinates)));
            XFileSaveData material_list = mesh.AddDataObject(XFileGuid.MeshMaterialList, string.Empty, Guid.Empty, pack(w =>
            {
                w.Write(m_parts.Count);
                w.Write(triangle_count);
                foreach (int p in m_triangle_parts) { w.Write(p); }
            }));
            foreach (part p in m_parts)
            {
                Color color = Color.FromArgb(p.m_color);
                XFileSaveData material = material_list.AddDataObject(XFileGuid.Material, string.Empty, Guid.Empty, pack(w =>
                {
                    w.Write(color.R / 255.0f);
                    w.Write(color.G / 255.0f);
                    w.Write(color.B / 255.0f);
                    w.Write(color.A / 255.0f);
                    for (int i = 0; i < 7; i++) { w.Write(0.0f); }
                }));
                if (p.m_texture != null)
                {
                    string png = Path.GetFileNameWithoutExtension(p.m_texture) + ".png";
                    //32bitに写す(24bitの画像にはMonoのMakeTransparentが効かない)
                    using (Bitmap source = new Bitmap(p.m_texture))
                    using (Bitmap bmp = new Bitmap(source))
                    {
                        if (p.m_transparent_color.HasValue) { bmp.MakeTransparent(Color.FromArgb(p.m_transparent_color.Value)); }
                        bmp.Save(Path.Combine(out_directory, png), ImageFormat.Png);
                    }
                    material.AddDataObject(XFileGuid.TextureFilename, string.Empty, Guid.Empty, Encoding.ASCII.GetBytes(png + '\0'));
                }
            }
            save_object.Save();
            save_object.Dispose();
            xfile_manager.Dispose();
        }

        static byte[] pack(Action<BinaryWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            write(new BinaryWriter(stream));
            return stream.ToArray();
        }
        static void write_vectors(BinaryWriter w, IList<float[]> vectors)
        {
            w.Write(vectors.Count);
            foreach (float[] v in vectors)
            {
                foreach (float f in v) { w.Write(f); }
            }
        }
        static float[] cross(float[] a, float[] b)
        {
            return new float[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        }
        static float[] normalize(float[] v)
        {
            float length = (float)Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            return length == 0 ? v : new float[] { v[0] / length, v[1] / length, v[2] / length };
        }
    }
}
