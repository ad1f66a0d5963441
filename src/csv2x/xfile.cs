/*
 * Converts a source model into a DirectX .x file in an output directory, logging progress to a
 * TextBox. The xfile constructor picks the route by extension: a .x source gets an xfile_parser,
 * and any other source is read whole as text. For that text, parse_csv_file later replays it one
 * comma-separated command per line into a mesh_builder, which generate_model writes out.
 * xfile_parser instead copies the first Mesh and chosen child templates into a new text-format .x
 * file, converting referenced textures to PNG. Construct first, then call generate, which relies
 * on the text or parser the constructor set up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Rock_On;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Drawing;
using System.IO;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;

namespace Rock_On
{
    class xfile
    {
        /// <summary>
        /// Whole text of a non-.x source; stays unset for .x sources or when reading fails.
        /// </summary>
        string m_old_structure_text;
        string m_full_path_and_file_name;//元file
        /// <summary>
        /// For a source models/car.csv this holds car.x, and m_old_file_name holds car.csv, which
        /// is used only in log lines.
        /// </summary>
        string m_file_name;//新file
        string m_old_file_name;

        TextBox m_write_line_intf;
        xfile_parser m_xof_parser;

        public xfile(string file_name, TextBox write_line_intf)
        {
            m_write_line_intf       = write_line_intf;
            m_full_path_and_file_name    = file_name;
            m_file_name             = Path.ChangeExtension(Path.GetFileName(m_full_path_and_file_name), ".x");
            m_old_file_name         = Path.GetFileName(m_full_path_and_file_name);
            // The extension test ignores case, so CAR.X also takes the parser route.
            if (Path.GetExtension(file_name).ToLower() == ".x")
            {
                m_xof_parser = new xfile_parser(file_name);
            }
            else
            {
                read_structure_file(file_name);
                m_xof_parser = null;
            }
        }
        void read_structure_file(string file_name)
        {
            // Any read error is swallowed and leaves m_old_structure_text unset.
            try
            {
                // FileShare.ReadWrite lets the file open even while another process has it open
                // for writing.
                FileStream fs = new FileStream(file_name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                StreamReader sr = new StreamReader(fs);
                m_old_structure_text = sr.ReadToEnd();
                fs.Close();
            }
            catch { return; }
        }
        public void generate(E_MESH_BUILDER_XFILE_TYPE xfile_type, string out_directory)
        {
            m_write_line_intf.AppendText("-------------- converting : " + m_old_file_name + "\r\n");
            if (m_xof_parser != null)
            {
                m_xof_parser.parse_and_generate(out_directory);
            }
            else
            {
                // On this route the output directory is created after parsing; the parser route
                // creates it itself in parse_and_generate.
                Rock_On.mesh_builder mb = parse_csv_file(new StringReader(m_old_structure_text));
                //file check
                if (!Directory.Exists(out_directory))
                {
                    Directory.CreateDirectory(out_directory);
                }
                // The log treats indices as a triangle list: 36 indices are reported as 12 faces.
                m_write_line_intf.AppendText("vertices : " + mb.get_vertex_count() + "\r\n" + "faces (triangle list) : " + mb.get_index_count() / 3 + "\r\n");
                m_write_line_intf.AppendText("generating .x file and .png textures...\r\n");
                mb.generate_model(m_file_name, out_directory, xfile_type);
            }
            m_write_line_intf.AppendText("-------------- completed. --------------\r\n");
        }

        mesh_builder parse_csv_file(StringReader sr)
        {
            mesh_builder mb = new mesh_builder();
            int i, j;
            float[] f;
            string line;
            string[] words;
            string s;
            m_write_line_intf.AppendText("analyzing structure file...\r\n");

            for (; ; )
            {
                // DoEvents on each line lets the form repaint and show the log during a long
                // parse.
                Application.DoEvents();
                line = sr.ReadLine();
                if (line == null)
                {
                    break;
                }

                // Field 0 is the command; fields 1 to 4 go into f[0..3], and missing fields leave
                // 0, so "Cube,1" gives f = {1,0,0,0}.
                words = line.Split(',');
                f = new float[0x04];
                for (i = 0; i < 0x04; i++)
                {
                    if (i + 1 >= words.Length)
                    {
                        break;
                    }


                    try
                    {
                        // The invariant culture means '.' is the decimal point whatever the system
                        // locale.
                        f[i] = float.Parse(words[i + 1].Trim(), CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        // A failing field may carry a trailing ';' comment: "2.5 ;top" keeps "2.5
                        // " and TryParse stores 2.5. An empty field, one starting with ';' or one
                        // with no ';' leaves 0.
                        s = words[i + 1].Trim();
                        if (s != string.Empty && s[0] != ';')
                        {
                            for (j = 0; j < s.Length; j++)
                            {
                                if (s[j] == ';')
                                {
                                    s = s.Remove(j);
                                    float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f[i]);
                                    break;
                                }
                            }
                        }
                    }
                }
                // A ';' in the command field cuts off the rest, so "Cube;note" still runs Cube and
                // a line starting with ';' becomes an empty command.
                for (j = 0; j < words[0].Length; j++)
                {
                    if (words[0][j] == ';')
                    {
                        words[0] = words[0].Remove(j);
                        break;
                    }
                }
                // Matching is case-insensitive after trimming; commands matching no case are
                // ignored.
                switch (words[0].Trim().ToLower())
                {
                    case "createmeshbuilder":
                        mb.create_mesh_builder();
                        break;

                    case "addvertex":
                        mb.add_vertex(f[0], f[1], f[2]);
                        break;

                    case "addface":
                        // The first three indices come from f, truncated toward zero. More are
                        // taken from field 4 on while the previous field has no ';' and the next
                        // is non-empty before any ';'. "AddFace,0,1,2,3" yields {0,1,2,3}, while
                        // "AddFace,0,1,2;x,3" stops at {0,1,2}.
                        int[] fs = new int[0x03] { (int)f[0], (int)f[1], (int)f[2] };
                        int index = 3;
                        while (true)
                        {
                            if (index + 1 >= words.Length)
                            {
                                break;
                            }
                            if (words[index + 1].Split(';')[0].Trim() != "" && words[index].IndexOf(';') < 0)
                            {
                                int[] temp = new int[index + 1];
                                fs.CopyTo(temp, 0);
                                // Extra indices go through int.Parse, so they must be plain
                                // integers; each one grows the array by one slot.
                                temp[index] = int.Parse(words[index + 1].Split(';')[0].Trim());
                                fs = temp;
                                index++;
                            }
                            else
                            {
                                break;
                            }
                        }
                        McD3dLib.AddFace(ref mb, fs);
                        break;

                    case "addface2":
                        // Same index collection as addface; the result goes to AddFace2.
                        int[] fs2 = new int[0x03] { (int)f[0], (int)f[1], (int)f[2] };
                        int index2 = 3;
                        while (true)
                        {
                            if (index2 + 1 >= words.Length)
                            {
                                break;
                            }
                            if (words[index2 + 1].Split(';')[0].Trim() != "" && words[index2].IndexOf(';') < 0)
                            {
                                int[] temp = new int[index2 + 1];
                                fs2.CopyTo(temp, 0);
                                temp[index2] = int.Parse(words[index2 + 1].Split(';')[0].Trim());
                                fs2 = temp;
                                index2++;
                            }
                            else
                            {
                                break;
                            }
                        }
                        McD3dLib.AddFace2(ref mb, fs2);
                        break;

                    case "setcolor":
                        // A fourth value of 0 means opaque RGB, so an explicit alpha of 0 is also
                        // treated as opaque. "SetColor,255,0,0,128" gives red with alpha 128.
                        if (f[0x03] == 0.0f)
                        {
                            mb.set_color(McD3dLib.CreateColorArgb((int)f[0], (int)f[1], (int)f[2]));
                        }
                        else
                        {
                            mb.set_color(McD3dLib.CreateColorArgb((int)f[0x03], (int)f[0], (int)f[1], (int)f[2]));
                        }
                        break;

                    case "cube":
                        // A zero or missing second or third value falls back to the first inside
                        // Cube, so "Cube,1" gives a cube 2 units wide.
                        McD3dLib.Cube(ref mb, f[0], f[1], f[2]);
                        break;

                    case "cylinder":
                        // Fields are sides, top radius, bottom radius and height; the side count
                        // is truncated to an int.
                        McD3dLib.Cylinder(ref mb, (int)f[0], f[1], f[2], f[3]);
                        break;

                    case "translate":
                        mb.translate(f[0], f[1], f[2]);
                        break;

                    case "rotate":
                        // The angle field is in degrees and is converted to radians here: 90
                        // becomes about 1.5708.
                        McD3dLib.Rotate(ref mb, f[0], f[1], f[2], f[3] * (float)Math.PI / 180.0f);
                        break;

                    case "generatenormals":
                        mb.generate_normals(false);
                        break;

                    case "loadtexture":
                        // The name is resolved against the structure file's directory with any ';'
                        // comment stripped; a missing file is skipped without a log line.
                        string file = Path.Combine(Path.GetDirectoryName(m_full_path_and_file_name), words[1].Split(';')[0].Trim());
                        if (!File.Exists(file)) { break; }
                        mb.set_texture(file);
                        break;

                    case "settexturecoordinates":
                        // The first value is truncated to a short; the other two are passed as
                        // read.
                        mb.set_texture_coordinates((short)f[0], f[1], f[2]);
                        break;

                    case "setdecaltransparentcolor":
                        // The transparent colour is always built opaque from three RGB values.
                        mb.set_texture_transparent(McD3dLib.CreateColorArgb((int)f[0], (int)f[1], (int)f[2]));
                        break;


                }
            }
            sr.Close();
            return mb;
        }

    }

    class xfile_parser
    {
        string m_full_path_and_name;
        string m_directory;
        string m_file_name;
        public xfile_parser(string source_full_path_and_name)
        {
            m_full_path_and_name    = source_full_path_and_name;
            m_file_name             = Path.GetFileName(source_full_path_and_name);
            m_directory             = Path.GetDirectoryName(m_full_path_and_name);
        }
        public void parse_and_generate(string destination_directory)
        {
            if (!Directory.Exists(destination_directory))
            {
                Directory.CreateDirectory(destination_directory);
            }
            // The output keeps the source file name and is written in text format.
            XFileManager xfile_manager = new XFileManager();

            //file生成

            XFileSaveObject out_xof_savefile = xfile_manager.CreateSaveObject(
                    Path.Combine(destination_directory, m_file_name), XFileFormat.Text
                );
            //xfile操作開始
            xfile_manager.RegisterDefaultTemplates();

            // Default templates are registered before loading, and the source's own templates
            // after, so both standard and custom template GUIDs are known.
            XFile xof_file = xfile_manager.FromFile(m_full_path_and_name);
            xfile_manager.RegisterXFileTemplates(xof_file);

            //モデル情報読み込み
            XFileData[] xof_mesh_list = find_template(xof_file, XFileGuid.Mesh);
            // Only the first top-level Mesh is copied; every other top-level object is left out.
            XFileSaveData xfile_save_mesh = null;
            if (xof_mesh_list.Length > 0)
            {
                xfile_save_mesh = write_template(ref out_xof_savefile, xof_mesh_list[0]);
            }
            else
            {
                // With no Mesh, the output is saved without data objects before cleanup.
                out_xof_savefile.Save();
                out_xof_savefile.Dispose();
                xfile_manager.Dispose();
                return;
            }

            // Each search looks only at the direct children of that first Mesh, and only the first
            // match is copied, nested under the copied mesh.
            XFileData[] xof_tex_list = find_template(xof_mesh_list[0],XFileGuid.MeshTextureCoords);
            if (xof_tex_list.Length > 0)
            {
                write_template(ref xfile_save_mesh, xof_tex_list[0]);
            }

            XFileData[] xof_mesh_normal_list = find_template(xof_mesh_list[0],XFileGuid.MeshNormals);
            if (xof_mesh_normal_list.Length > 0)
            {
                write_template(ref xfile_save_mesh, xof_mesh_normal_list[0]);
            }

            XFileData[] xof_vertex_color = find_template(xof_mesh_list[0], XFileGuid.MeshVertexColors);
            if (xof_vertex_color.Length > 0)
            {
                write_template(ref xfile_save_mesh, xof_vertex_color[0]);
            }


            XFileData[] xof_material_list = find_template(xof_mesh_list[0],XFileGuid.MeshMaterialList);
            XFileSaveData xfile_save_material = null;
            if (xof_material_list.Length > 0)
            {
                // Unlike the single children above, every Material under the list is copied, each
                // nested under the copied list.
                xfile_save_material = write_template(ref xfile_save_mesh, xof_material_list[0]);

                XFileData[] xof_material = find_template(xof_material_list[0],XFileGuid.Material);
                foreach (XFileData xof_material_child in xof_material)
                {
                    XFileSaveData xfile_save_material_child = write_template(ref xfile_save_material, xof_material_child);

                    XFileData[] xof_texfile_child = find_template(xof_material_child, XFileGuid.TextureFilename);
                    if (xof_texfile_child.Length > 0)
                    {
                        GraphicsStream gs = xof_texfile_child[0].Lock();

                        string s = gs.Read(false);
                        // The filename data is read as a string, and its last character, the
                        // terminating '\0', is dropped before use.
                        s = s.Remove(s.Length - 1);
                        string in_tex_file = Path.Combine(m_directory, s);
                        // For "tex\wood.bmp" the image is read from tex\wood.bmp beside the source
                        // and written as tex\wood.png under the destination.
                        string out_tex_file = Path.ChangeExtension(s, ".png");
                        string out_tex_path = Path.Combine(destination_directory, out_tex_file);
                        // Conversion happens only when the target stays inside the destination and
                        // the source image exists; otherwise the filename data is copied
                        // unchanged.
                        if (is_inside_directory(destination_directory, out_tex_path) && File.Exists(in_tex_file))
                        {
                            // new Bitmap(Image) makes an ARGB copy of the loaded image;
                            // MakeTransparent then turns every pure black pixel transparent.
                            Bitmap bmp = new Bitmap(new Bitmap(in_tex_file));
                            bmp.MakeTransparent(Color.Black);
                            bmp.Save(out_tex_path, ImageFormat.Png);
                            // The new name overwrites the locked data from its start with a
                            // trailing '\0'. Unlock must come before write_template locks the same
                            // object to copy its bytes.
                            gs.Seek(0, SeekOrigin.Begin);
                            gs.Write(System.Text.Encoding.ASCII.GetBytes(out_tex_file + '\0'));
                        }
                        xof_texfile_child[0].Unlock();

                        write_template(ref xfile_save_material_child, xof_texfile_child[0]);
                    }
                }
            }
            
            out_xof_savefile.Save();
            out_xof_savefile.Dispose();
            xfile_manager.Dispose();
        }
        static bool is_inside_directory(string base_directory, string path)
        {
            // One trailing separator is added so base "out" does not accept "out2\a.png". Full
            // paths are compared ignoring case, so "out\..\a.png" is rejected.
            string full_base = Path.GetFullPath(base_directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full_path = Path.GetFullPath(path);
            return full_path.StartsWith(full_base, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Returns the direct children whose type GUID matches, in file order; grandchildren are
        /// not searched.
        /// </summary>
        XFileData[] find_template(XFileData root_data,Guid guid)
        {
            List<XFileData> out_children = new List<XFileData>();
            for(int i = 0; i < root_data.NumberChildren;i++)
            {
                XFileData child = root_data.GetChild(i);
                if (child.Type == guid) { out_children.Add(child); }
            }
            return out_children.ToArray();
        }
        /// <summary>
        /// Same search over the top-level objects of a loaded file.
        /// </summary>
        XFileData[] find_template(XFile root_data, Guid guid)
        {
            List<XFileData> out_children = new List<XFileData>();
            for (int i = 0; i < root_data.NumberChildren; i++)
            {
                XFileData child = root_data.GetChild(i);
                if (child.Type == guid) { out_children.Add(child); }
            }
            return out_children.ToArray();
        }
        XFileSaveData write_template(ref XFileSaveObject xof_save_object, XFileData xof_data)
        {
            // Copies only the object's own data bytes into a new unnamed object with an empty
            // GUID, so the caller must add each wanted child separately; the returned handle lets
            // children nest under it.
            GraphicsStream stream = xof_data.Lock();
            byte[] bs = new byte[stream.Length];
            stream.Read(bs, 0, bs.Length);
            xof_data.Unlock();

            return xof_save_object.AddDataObject(xof_data.Type, string.Empty, Guid.Empty, bs);
        }
        XFileSaveData write_template(ref XFileSaveData xof_parent_save_data, XFileData xof_data)
        {
            // Same copy, but nested under an object already written to the save file.
            GraphicsStream stream = xof_data.Lock();
            byte[] bs = new byte[stream.Length];
            stream.Read(bs, 0, bs.Length);
            xof_data.Unlock();

            return xof_parent_save_data.AddDataObject(xof_data.Type, string.Empty, Guid.Empty, bs);
        }
    }
}
