// Part of the Unity engine stand-in: Resources, TextAsset, AssetBundle, textures, sprites, materials, WebCamTexture.
// There is no art: what is not a real file is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }

	internal static class Placeholders
	{
		/// <summary>The blank asset of type t with that name, or null when the type has no blank form.</summary>
		internal static Object Make(Type t, string name)
		{
			if (t == typeof(GameObject) || t == typeof(Object)) return new GameObject(name, true) { isPlaceholder = true };
			if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
				return new GameObject(name, true) { isPlaceholder = true }.GetComponent(t);
			if (t == typeof(Sprite)) return Sprite.Blank(name);
			if (t == typeof(Texture2D) || t == typeof(Texture)) return new Texture2D(2, 2) { name = name };
			if (t == typeof(Material)) return new Material((Shader)null) { name = name };
			return null;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public string text
		{
			get
			{
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}
		public byte[] bytes { get { return m_Bytes; } }
		public override string ToString() { return text; }
	}

	/// <summary>Reads the folder "Resources" beside the program. A TextAsset is a real file (name.json, .txt or .xml);
	/// a missing prefab is a blank placeholder GameObject; sprites, textures and materials are blank.</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
		static readonly string[] s_TextExtensions = { ".json", ".txt", ".xml" };

		static Resources() { PlayerLoop.OnReset(() => s_Loaded.Clear()); }

		static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		static string TextFile(string path)
		{
			foreach (var ext in s_TextExtensions)
			{
				var f = Path.Combine(Folder, path + ext);
				if (File.Exists(f)) return f;
			}
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			string key = systemTypeInstance.FullName + ":" + path;
			if (s_Loaded.TryGetValue(key, out var cached) && cached) return cached;
			Object result = null;
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				var f = TextFile(path);
				if (f != null) result = new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(path) };
			}
			if (result == null && systemTypeInstance != typeof(TextAsset))
				result = Placeholders.Make(systemTypeInstance, Path.GetFileName(path));
			if (result is GameObject go) BuildPrefab(go, Path.Combine(Folder, path + ".prefab"));
			if (result != null) s_Loaded[key] = result;
			return result;
		}
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true }; }

		/// <summary>A prefab file, Resources/NAME.prefab, is the plainest form of a missing prefab, made under the
		/// blank placeholder one line at a time (# starts a comment): "path" makes that child, in order;
		/// "path = text" also sets its Text; "path : Type" adds the component Type (by class name);
		/// "path : Type.member = other" sets that component's member to the object, or its component of the
		/// member's type, at the path other; a member of another type is set to the value other (a number,
		/// a name, numbers "x,y,..." for a struct such as Rect, or texts "a,b,..." for a list such as a Dropdown's options). Paths are from the prefab's root (empty
		/// for the root itself); Type may be a full name, and "GameObject" is the object itself (e.g. a template
		/// made inactive: "path : GameObject.active = false"). Everything else stays blank.</summary>
		static void BuildPrefab(GameObject go, string file)
		{
			if (!File.Exists(file)) return;
			foreach (var raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				line = " " + line + " "; // the root's lines start with " : ", a reference to it ends with " = "
				int colon = line.IndexOf(" : ", StringComparison.Ordinal), eq = line.IndexOf(" = ", StringComparison.Ordinal);
				string path = line.Substring(0, colon >= 0 ? colon : eq >= 0 ? eq : line.Length).Trim();
				var child = path.Length == 0 ? go.transform : go.transform.Find(path);
				if (colon < 0)
				{
					if (eq >= 0) child.GetComponent<UI.Text>().text = line.Substring(eq + 3, line.Length - eq - 4);
					continue;
				}
				string spec = (eq > colon ? line.Substring(colon + 3, eq - colon - 3) : line.Substring(colon + 3)).Trim();
				int dot = eq > colon ? spec.LastIndexOf('.') : -1;
				var componentType = ComponentType(dot >= 0 ? spec.Substring(0, dot) : spec);
				object component = componentType == typeof(GameObject) ? child.gameObject : (object)child.gameObject.GetComponent(componentType);
				if (dot < 0) continue;
				var member = component.GetType().GetMember(spec.Substring(dot + 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)[0];
				Type type = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
				string otherPath = line.Substring(eq + 3).Trim();
				object value;
				if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
				{
					var other = otherPath.Length == 0 ? go.transform : go.transform.Find(otherPath);
					value = type == typeof(GameObject) ? other.gameObject : (object)other.gameObject.GetComponent(type);
				}
				else value = Value(type, otherPath);
				if (member is FieldInfo field) field.SetValue(component, value);
				else ((PropertyInfo)member).SetValue(component, value);
			}
		}

		/// <summary>The value text names: a string, number, bool or enum as written, a struct from its numbers,
		/// a list (a Dropdown's options) from its items' texts "a,b,...".</summary>
		static object Value(Type type, string text)
		{
			var culture = System.Globalization.CultureInfo.InvariantCulture;
			if (type == typeof(string)) return text;
			if (type.IsEnum) return Enum.Parse(type, text);
			if (type.IsPrimitive) return Convert.ChangeType(text, type, culture);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (System.Collections.IList)Activator.CreateInstance(type);
				foreach (var item in text.Split(',')) list.Add(Activator.CreateInstance(type.GetGenericArguments()[0], item));
				return list;
			}
			var numbers = Array.ConvertAll(text.Split(','), n => (object)float.Parse(n, culture));
			return Activator.CreateInstance(type, numbers);
		}

		static Type ComponentType(string name)
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				foreach (var type in assembly.GetTypes())
					if ((type.Name == name || type.FullName == name) && (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))) return type;
			throw new ArgumentException("prefab file: no component type " + name);
		}
	}

	/// <summary>A bundle's content cannot be read here: every bundle is a blank one whose assets are placeholders.
	/// As in Unity, loading a missing file gives null, and a file already loaded (not unloaded) cannot be loaded again.</summary>
	public class AssetBundle : Object
	{
		static readonly HashSet<string> s_OpenFiles = new HashSet<string>();
		readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>();
		string m_File;

		static AssetBundle() { PlayerLoop.OnReset(() => s_OpenFiles.Clear()); }

		AssetBundle(string name) { this.name = name; }

		public static AssetBundle LoadFromFile(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			string full = Path.GetFullPath(path);
			if (!s_OpenFiles.Add(full))
			{
				Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
				return null;
			}
			return new AssetBundle(Path.GetFileNameWithoutExtension(path)) { m_File = full };
		}
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			if (binary == null || binary.Length == 0) { Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'."); return null; }
			return new AssetBundle("Memory");
		}

		public bool Contains(string name) { return !m_Destroyed; }
		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
		public Object LoadAsset(string name, Type type)
		{
			string key = type.FullName + ":" + name;
			if (m_Assets.TryGetValue(key, out var a) && a) return a;
			a = Placeholders.Make(type, name);
			if (a != null) m_Assets[key] = a;
			return a;
		}
		/// <summary>One placeholder named after the bundle, for the kinds that have a blank form.</summary>
		public T[] LoadAllAssets<T>() where T : Object
		{
			var a = LoadAsset(name, typeof(T)) as T;
			return a != null ? new[] { a } : new T[0];
		}
		public Object[] LoadAllAssets() { return new[] { LoadAsset(name, typeof(GameObject)) }; }
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (m_File != null) s_OpenFiles.Remove(m_File);
			if (unloadAllLoadedObjects) foreach (var a in m_Assets.Values) if (a) a.DestroyNow();
			m_Assets.Clear();
			m_Destroyed = true;
		}
		internal override void DestroyNow() { Unload(false); }
	}

	public class Texture : Object
	{
		internal int m_Width, m_Height;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
	}

	/// <summary>Raw RGBA pixels kept in memory, row by row from the bottom as in Unity. A new texture is blank (clear).</summary>
	public class Texture2D : Texture
	{
		internal Color32[] m_Pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = Math.Max(1, width);
			m_Height = Math.Max(1, height);
			format = textureFormat;
			m_Pixels = new Color32[m_Width * m_Height];
		}

		public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }
		public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) { return Block(m_Pixels, m_Width, m_Height, x, y, blockWidth, blockHeight); }
		/// <summary>The color at normalized (u, v), blended from the four nearest pixels; outside 0..1 it repeats
		/// (a new texture's wrap mode).</summary>
		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
			int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
			float tx = fx - x0, ty = fy - y0;
			Color bottom = Color.Lerp(Wrapped(x0, y0), Wrapped(x0 + 1, y0), tx);
			Color top = Color.Lerp(Wrapped(x0, y0 + 1), Wrapped(x0 + 1, y0 + 1), tx);
			return Color.Lerp(bottom, top, ty);
		}
		Color Wrapped(int x, int y) { return m_Pixels[((y % m_Height + m_Height) % m_Height) * m_Width + (x % m_Width + m_Width) % m_Width]; }
		public Color GetPixel(int x, int y) { return m_Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color; }
		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the texture");
			Array.Copy(colors, m_Pixels, colors.Length);
		}
		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the texture");
			for (int i = 0; i < colors.Length; i++) m_Pixels[i] = colors[i];
		}
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
		public bool Resize(int width, int height)
		{
			m_Width = width; m_Height = height;
			m_Pixels = new Color32[width * height];
			return true;
		}

		/// <summary>Reads from the screen; nothing is drawn there, so the block read is black.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}

		/// <summary>A real baseline JPEG of the pixels (quality 1..100, 75 by default); alpha is dropped.</summary>
		public byte[] EncodeToJPG() { return EncodeToJPG(75); }
		public byte[] EncodeToJPG(int quality) { return Jpeg.Encode(m_Pixels, m_Width, m_Height, quality); }

		/// <summary>A real PNG (8-bit RGBA) of the pixels.</summary>
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = m_Height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < m_Width; x++) { var c = m_Pixels[y * m_Width + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
			}
			var z = new MemoryStream();
			using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Optimal, true)) raw.WriteTo(zs);
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			var ihdr = new byte[13];
			Be(ihdr, 0, m_Width); Be(ihdr, 4, m_Height);
			ihdr[8] = 8; ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Be(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			Be(head, 0, data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			foreach (var bt in System.Linq.Enumerable.Concat(System.Linq.Enumerable.Skip(head, 4), data))
			{
				crc ^= bt;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			crc ^= 0xFFFFFFFF;
			var tail = new byte[4];
			Be(tail, 0, (int)crc);
			s.Write(tail, 0, 4);
		}

		/// <summary>Takes the size from a PNG or JPEG header; the pixels stay blank (no decoder here).</summary>
		public bool LoadImage(byte[] data) { return LoadImage(data, false); }
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			int w, h;
			if (!ImageSize(data, out w, out h)) { Resize(8, 8); return false; }
			Resize(w, h);
			return true;
		}

		internal static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24) return false;
			if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
				h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
				return w > 0 && h > 0;
			}
			if (d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF) { i++; continue; }
					byte m = d[i + 1];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
					{
						h = d[i + 5] << 8 | d[i + 6];
						w = d[i + 7] << 8 | d[i + 8];
						return w > 0 && h > 0;
					}
					i += 2 + (d[i + 2] << 8 | d[i + 3]);
				}
			}
			return false;
		}

		internal static Color[] Block(Color32[] px, int w, int h, int x, int y, int bw, int bh)
		{
			if (x < 0 || y < 0 || bw < 0 || bh < 0 || x + bw > w || y + bh > h) throw new ArgumentException("GetPixels: the block is outside the texture");
			var r = new Color[bw * bh];
			for (int j = 0; j < bh; j++)
				for (int i = 0; i < bw; i++) r[j * bw + i] = px[(y + j) * w + x + i];
			return r;
		}
	}

	/// <summary>Stand-in for the device camera: there is no device; it plays the frame last handed to
	/// WebCamTexture.SetFrame (blank until then).</summary>
	public class WebCamTexture : Texture
	{
		static Color32[] s_Frame;
		static int s_FrameWidth = 640, s_FrameHeight = 480;

		static WebCamTexture() { PlayerLoop.OnReset(() => { s_Frame = null; s_FrameWidth = 640; s_FrameHeight = 480; }); }

		/// <summary>Stand-in only: the picture every camera sees from now on, w*h pixels row by row from the bottom.</summary>
		public static void SetFrame(Color32[] pixels, int w, int h)
		{
			if (pixels == null || pixels.Length != w * h) throw new ArgumentException("SetFrame: pixels must hold w*h colors");
			s_Frame = (Color32[])pixels.Clone();
			s_FrameWidth = w;
			s_FrameHeight = h;
		}

		public WebCamTexture() { }
		public WebCamTexture(int requestedWidth, int requestedHeight) { this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; }
		public WebCamTexture(string deviceName) { this.deviceName = deviceName; }
		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(requestedWidth, requestedHeight) { this.deviceName = deviceName; }

		public string deviceName { get; set; } = "Camera";
		public int requestedWidth { get; set; }
		public int requestedHeight { get; set; }
		public bool isPlaying { get; private set; }
		/// <summary>The frame's size while playing; 16 x 16 before, as Unity.</summary>
		public override int width { get { return isPlaying ? s_FrameWidth : 16; } set { } }
		public override int height { get { return isPlaying ? s_FrameHeight : 16; } set { } }

		public void Play() { isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; }

		Color32[] Frame { get { return s_Frame ?? new Color32[s_FrameWidth * s_FrameHeight]; } }
		public Color32[] GetPixels32() { return (Color32[])Frame.Clone(); }
		public Color32[] GetPixels32(Color32[] colors)
		{
			var f = Frame;
			if (colors == null || colors.Length != f.Length) return (Color32[])f.Clone();
			Array.Copy(f, colors, f.Length);
			return colors;
		}
		public Color[] GetPixels() { return GetPixels(0, 0, s_FrameWidth, s_FrameHeight); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) { return Texture2D.Block(Frame, s_FrameWidth, s_FrameHeight, x, y, blockWidth, blockHeight); }
		public Color GetPixel(int x, int y) { return Frame[y * s_FrameWidth + x]; }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		Sprite() { }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
		internal static Sprite Blank(string name)
		{
			var s = Create(new Texture2D(2, 2) { name = name }, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
			s.name = name;
			return s;
		}
	}

	public sealed class Shader : Object
	{
		Shader(string name) { this.name = name; }
		public static Shader Find(string name) { return new Shader(name); }
	}

	public class Material : Object
	{
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		/// <summary>Nothing is drawn; the pass is always there.</summary>
		public bool SetPass(int pass) { return true; }
	}
}
