// stand-in for Managed DirectX's X-file API: reads and writes text .x files only
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.DirectX.Direct3D
{
    public enum XFileFormat { Text }

    public static class XFileGuid
    {
        public static readonly Guid Mesh = new Guid("3D82AB44-62DA-11cf-AB39-0020AF71E433");
        public static readonly Guid MeshNormals = new Guid("F6F23F43-7686-11cf-8F52-0040333594A3");
        public static readonly Guid MeshTextureCoords = new Guid("F6F23F40-7686-11cf-8F52-0040333594A3");
        public static readonly Guid MeshVertexColors = new Guid("1630B821-7842-11cf-8F52-0040333594A3");
        public static readonly Guid MeshMaterialList = new Guid("F6F23F42-7686-11cf-8F52-0040333594A3");
        public static readonly Guid Material = new Guid("3D82AB4D-62DA-11cf-AB39-0020AF71E433");
        public static readonly Guid TextureFilename = new Guid("A42790E1-7810-11cf-8F52-0040333594A3");
    }

    class x_member
    {
        public string m_type;
        public string m_name;
        public string m_dimension;
    }

    class x_template
    {
        public string m_name;
        public Guid m_guid;
        public List<x_member> m_members = new List<x_member>();
    }

    public class XFile
    {
        internal List<XFileData> m_children = new List<XFileData>();
        internal List<x_template> m_templates = new List<x_template>();
        public int NumberChildren { get { return m_children.Count; } }
        public XFileData GetChild(int index) { return m_children[index]; }
    }

    public class XFileData : XFile
    {
        internal Guid m_type;
        internal byte[] m_data = new byte[0];
        GraphicsStream m_stream;
        public Guid Type { get { return m_type; } }
        public GraphicsStream Lock()
        {
            m_stream = new GraphicsStream(m_data);
            return m_stream;
        }
        public void Unlock()
        {
            m_data = m_stream.ToArray();
        }
    }

    public class XFileSaveData
    {
        internal Guid m_type;
        internal string m_name;
        internal byte[] m_data;
        internal List<XFileSaveData> m_children = new List<XFileSaveData>();
        public XFileSaveData AddDataObject(Guid type, string name, Guid id, byte[] data)
        {
            XFileSaveData child = new XFileSaveData();
            child.m_type = type;
            child.m_name = name;
            child.m_data = data;
            m_children.Add(child);
            return child;
        }
    }

    public class XFileSaveObject : XFileSaveData
    {
        XFileManager m_manager;
        string m_file_name;
        internal XFileSaveObject(XFileManager manager, string file_name)
        {
            m_manager = manager;
            m_file_name = file_name;
        }
        public void Save()
        {
            StringBuilder text = new StringBuilder("xof 0303txt 0032\n");
            foreach (XFileSaveData child in m_children)
            {
                m_manager.write_data(child, text, "");
            }
            File.WriteAllText(m_file_name, text.ToString());
        }
        public void Dispose() { }
    }

    public class XFileManager : IDisposable
    {
        const string m_default_templates = @"xof 0303txt 0032
template Vector { <3D82AB5E-62DA-11cf-AB39-0020AF71E433> FLOAT x; FLOAT y; FLOAT z; }
template Coords2d { <F6F23F44-7686-11cf-8F52-0040333594A3> FLOAT u; FLOAT v; }
template ColorRGBA { <35FF44E0-6C7C-11cf-8F52-0040333594A3> FLOAT red; FLOAT green; FLOAT blue; FLOAT alpha; }
template ColorRGB { <D3E16E81-7835-11cf-8F52-0040333594A3> FLOAT red; FLOAT green; FLOAT blue; }
template IndexedColor { <1630B820-7842-11cf-8F52-0040333594A3> DWORD index; ColorRGBA indexColor; }
template MeshFace { <3D82AB5F-62DA-11cf-AB39-0020AF71E433> DWORD nFaceVertexIndices; array DWORD faceVertexIndices[nFaceVertexIndices]; }
template Mesh { <3D82AB44-62DA-11cf-AB39-0020AF71E433> DWORD nVertices; array Vector vertices[nVertices]; DWORD nFaces; array MeshFace faces[nFaces]; [...] }
template MeshNormals { <F6F23F43-7686-11cf-8F52-0040333594A3> DWORD nNormals; array Vector normals[nNormals]; DWORD nFaceNormals; array MeshFace faceNormals[nFaceNormals]; }
template MeshTextureCoords { <F6F23F40-7686-11cf-8F52-0040333594A3> DWORD nTextureCoords; array Coords2d textureCoords[nTextureCoords]; }
template MeshVertexColors { <1630B821-7842-11cf-8F52-0040333594A3> DWORD nVertexColors; array IndexedColor vertexColors[nVertexColors]; }
template MeshMaterialList { <F6F23F42-7686-11cf-8F52-0040333594A3> DWORD nMaterials; DWORD nFaceIndexes; array DWORD faceIndexes[nFaceIndexes]; [Material <3D82AB4D-62DA-11cf-AB39-0020AF71E433>] }
template Material { <3D82AB4D-62DA-11cf-AB39-0020AF71E433> ColorRGBA faceColor; FLOAT power; ColorRGB specularColor; ColorRGB emissiveColor; [...] }
template TextureFilename { <A42790E1-7810-11cf-8F52-0040333594A3> STRING filename; }";

        Dictionary<string, x_template> m_templates = new Dictionary<string, x_template>();

        public void RegisterDefaultTemplates()
        {
            RegisterXFileTemplates(read(m_default_templates, m_templates));
        }
        public void RegisterXFileTemplates(XFile file)
        {
            foreach (x_template t in file.m_templates)
            {
                m_templates[t.m_name] = t;
            }
        }
        public XFile FromFile(string file_name)
        {
            return read(File.ReadAllText(file_name), new Dictionary<string, x_template>(m_templates));
        }
        public XFileSaveObject CreateSaveObject(string file_name, XFileFormat format)
        {
            return new XFileSaveObject(this, file_name);
        }
        public void Dispose() { }

        static XFile read(string text, Dictionary<string, x_template> templates)
        {
            Queue<string> tokens = new Queue<string>();
            foreach (Match m in Regex.Matches(text, @"""[^""]*""|(//|#).*|<[^>]*>|[{}\[\];,]|[^\s{}\[\];,""<#/]+"))
            {
                if (!m.Groups[1].Success) { tokens.Enqueue(m.Value); }
            }
            XFile file = new XFile();
            //xof 0303txt 0032
            for (int i = 0; i < 3; i++) { tokens.Dequeue(); }
            while (tokens.Count > 0)
            {
                string word = tokens.Dequeue();
                if (word == "template")
                {
                    x_template t = read_template(tokens);
                    templates[t.m_name] = t;
                    file.m_templates.Add(t);
                }
                else
                {
                    file.m_children.Add(read_data(word, tokens, templates));
                }
            }
            return file;
        }
        static x_template read_template(Queue<string> tokens)
        {
            x_template t = new x_template();
            t.m_name = tokens.Dequeue();
            tokens.Dequeue();
            t.m_guid = new Guid(tokens.Dequeue().Trim('<', '>'));
            for (string word; (word = tokens.Dequeue()) != "}"; )
            {
                if (word == "[")
                {
                    while (tokens.Dequeue() != "]") { }
                    continue;
                }
                x_member m = new x_member();
                m.m_type = word == "array" ? tokens.Dequeue() : word;
                m.m_name = tokens.Dequeue();
                if (tokens.Peek() == "[")
                {
                    tokens.Dequeue();
                    m.m_dimension = tokens.Dequeue();
                    tokens.Dequeue();
                }
                tokens.Dequeue();
                t.m_members.Add(m);
            }
            return t;
        }
        static XFileData read_data(string type, Queue<string> tokens, Dictionary<string, x_template> templates)
        {
            XFileData data = new XFileData();
            Queue<string> values = new Queue<string>();
            string word = tokens.Dequeue();
            if (word != "{") { tokens.Dequeue(); }
            while ((word = tokens.Dequeue()) != "}")
            {
                if (word == "{")
                {
                    //参照は読み飛ばす
                    while (tokens.Dequeue() != "}") { }
                }
                else if (word[0] == '"' || char.IsDigit(word[0]) || "+-.".IndexOf(word[0]) >= 0)
                {
                    values.Enqueue(word);
                }
                else if (word != ";" && word != "," && word[0] != '<')
                {
                    data.m_children.Add(read_data(word, tokens, templates));
                }
            }
            x_template t;
            if (templates.TryGetValue(type, out t))
            {
                MemoryStream stream = new MemoryStream();
                walk(t, templates, values, null, new BinaryWriter(stream));
                data.m_type = t.m_guid;
                data.m_data = stream.ToArray();
            }
            return data;
        }
        internal void write_data(XFileSaveData data, StringBuilder text, string indent)
        {
            x_template t = m_templates.Values.First(x => x.m_guid == data.m_type);
            string name = string.IsNullOrEmpty(data.m_name) ? "" : data.m_name + " ";
            string values = string.Join("\n", walk(t, m_templates, null, new BinaryReader(new MemoryStream(data.m_data)), null));
            text.Append(indent + t.m_name + " " + name + "{\n " + indent + values.Replace("\n", "\n " + indent) + "\n");
            foreach (XFileSaveData child in data.m_children)
            {
                write_data(child, text, indent + " ");
            }
            text.Append(indent + "}\n");
        }
        //値をテンプレートの順に、テキストから(values)またはバイト列から(reader)読んでバイト列(writer)とテキストにする
        static List<string> walk(x_template t, Dictionary<string, x_template> templates, Queue<string> values, BinaryReader reader, BinaryWriter writer)
        {
            Dictionary<string, string> known = new Dictionary<string, string>();
            List<string> text = new List<string>();
            foreach (x_member m in t.m_members)
            {
                string size;
                int count = m.m_dimension == null ? 1 : int.Parse(known.TryGetValue(m.m_dimension, out size) ? size : m.m_dimension);
                x_template inner;
                bool is_struct = templates.TryGetValue(m.m_type, out inner);
                List<string> items = new List<string>();
                for (int i = 0; i < count; i++)
                {
                    items.Add(is_struct ? string.Join("", walk(inner, templates, values, reader, writer)) : walk_value(m.m_type, values, reader, writer));
                }
                string value = string.Join(is_struct ? ",\n" : ",", items);
                known[m.m_name] = value;
                text.Add(value + ";");
            }
            return text;
        }
        static string walk_value(string type, Queue<string> values, BinaryReader reader, BinaryWriter writer)
        {
            switch (type)
            {
                case "FLOAT":
                    float f = reader != null ? reader.ReadSingle() : float.Parse(values.Dequeue(), CultureInfo.InvariantCulture);
                    if (writer != null) { writer.Write(f); }
                    return f.ToString("R", CultureInfo.InvariantCulture);
                case "DWORD":
                    uint d = reader != null ? reader.ReadUInt32() : uint.Parse(values.Dequeue());
                    if (writer != null) { writer.Write(d); }
                    return d.ToString();
                case "WORD":
                    ushort w = reader != null ? reader.ReadUInt16() : ushort.Parse(values.Dequeue());
                    if (writer != null) { writer.Write(w); }
                    return w.ToString();
                case "STRING":
                    string s = "";
                    if (reader == null) { s = values.Dequeue().Trim('"'); }
                    else { for (char c; (c = (char)reader.ReadByte()) != '\0'; ) { s += c; } }
                    if (writer != null) { writer.Write(Encoding.ASCII.GetBytes(s + '\0')); }
                    return '"' + s + '"';
            }
            throw new NotSupportedException(type);
        }
    }
}
