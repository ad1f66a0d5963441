using System;
using System.Globalization;
using System.IO;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace csv2x.Tests
{
    public class structure_file_tests
    {
        static XFileData convert(string directory, string csv, out string log)
        {
            File.WriteAllText(Path.Combine(directory, "model.csv"), csv);
            log = test_files.convert(Path.Combine(directory, "model.csv"), Path.Combine(directory, "out"));
            return test_files.child(test_files.read(Path.Combine(directory, "out", "model.x")), XFileGuid.Mesh);
        }

        [Fact]
        public void converts_parts_colors_and_texture()
        {
            string directory = test_files.new_directory();
            test_files.write_bitmap(Path.Combine(directory, "tex.bmp"));
            string log;
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            XFileData mesh = convert(directory,
                "; two parts\nCreateMeshBuilder\nCube, 1, 1, 1\nSetColor, 255, 0, 0\nTranslate, 10.5, 0, 0\n" +
                "CreateMeshBuilder,, ; second\nAddVertex, 0, 0, 0\nAddVertex, 0, 1, 0\nAddVertex, 1, 1, 0\nAddVertex, 1, 0, 0\n" +
                "AddFace2, 0, 1, 2, 3 ; both, sides\nAddFace, 0, 1, 2, 3 ; quad, front\nLoadTexture, tex.bmp ; decal\nSetTextureCoordinates, 2, 1, 0.5 ; uv\nSetDecalTransparentColor, 0, 0, 255\n", out log);
            CultureInfo.CurrentCulture = culture;

            Assert.Contains("\r\nvertices : 12\r\nfaces (triangle list) : 18\r\n", log);
            BinaryReader r = test_files.data(mesh);
            Assert.Equal(12, r.ReadInt32());
            Assert.Equal(new float[] { 11.5f, 1, -1 }, test_files.floats(r, 3));
            r.BaseStream.Position = 4 + 12 * 12;
            Assert.Equal(18, r.ReadInt32());
            r = test_files.data(test_files.child(mesh, XFileGuid.MeshTextureCoords));
            r.BaseStream.Position = 4 + 10 * 8;
            Assert.Equal(new float[] { 1, 0.5f }, test_files.floats(r, 2));

            XFileData materials = test_files.child(mesh, XFileGuid.MeshMaterialList);
            Assert.Equal(2, test_files.data(materials).ReadInt32());
            Assert.Equal(new float[] { 1, 0, 0, 1 }, test_files.floats(test_files.data(test_files.child(materials, XFileGuid.Material)), 4));
            XFileData textured = test_files.child(materials, XFileGuid.Material, 1);
            Assert.Equal(new float[] { 1, 1, 1, 1 }, test_files.floats(test_files.data(textured), 4));
            Assert.Equal("tex.png\0", test_files.child(textured, XFileGuid.TextureFilename).Lock().Read(false));
            string png = Path.Combine(directory, "out", "tex.png");
            Assert.Equal(255, test_files.alpha(png, 1));
            Assert.Equal(0, test_files.alpha(png, 2));
        }

        [Fact]
        public void cylinder_has_smooth_normals()
        {
            string log;
            XFileData mesh = convert(test_files.new_directory(), "CreateMeshBuilder\nCylinder, 6, 1, 1, 2\n", out log);
            Assert.Contains("vertices : 12\r\nfaces (triangle list) : 20\r\n", log);
            BinaryReader r = test_files.data(test_files.child(mesh, XFileGuid.MeshNormals));
            Assert.Equal(12 + 20, r.ReadInt32());
            float[] n = test_files.floats(r, 3);
            Assert.True(n[0] > 0 && n[1] > 0);
            Assert.Equal(1, Math.Round(n[0] * n[0] + n[1] * n[1] + n[2] * n[2], 4));
            r.BaseStream.Position = 4 + 32 * 12 + 4;
            Assert.Equal(new[] { 3, 1, 0, 2 }, new[] { r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32() });
        }

        [Fact]
        public void rotate_and_translate_move_the_current_part_and_add_face2_faces_both_ways()
        {
            string log;
            XFileData mesh = convert(test_files.new_directory(), "CreateMeshBuilder\nAddVertex, 1, 0, 0\nRotate, 0, 0, 1, 90\n" +
                "CreateMeshBuilder\nAddVertex, 1, 0, 0\nTranslate, 0, 0, 5\n" +
                "CreateMeshBuilder\nAddVertex, 1, 0, 0\nAddVertex, 0, 1, 0\nAddVertex, 0, 0, 1\nAddFace2, 0, 1, 2\nGenerateNormals\n", out log);
            BinaryReader r = test_files.data(mesh);
            r.ReadInt32();
            float[] v = test_files.floats(r, 6);
            Assert.Equal(new double[] { 0, 1, 0, 1, 0, 5 }, test_files.round(v));
            r = test_files.data(test_files.child(mesh, XFileGuid.MeshNormals));
            r.BaseStream.Position = 4 + 5 * 12;
            Assert.Equal(new double[] { 0.5774, 0.5774, 0.5774, -0.5774, -0.5774, -0.5774 }, test_files.round(test_files.floats(r, 6)));
        }
    }
}
