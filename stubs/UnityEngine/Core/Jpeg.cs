// Part of the Unity engine stand-in: the JPEG encoding behind Texture2D.EncodeToJPG. A real baseline
// JPEG (JFIF, YCbCr 4:4:4, the example tables of ITU T.81 Annex K, quality scaled as in libjpeg).
using System;
using System.IO;

namespace UnityEngine
{
	internal static class Jpeg
	{
		static readonly byte[] s_ZigZag = { 0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
			35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63 };
		static readonly byte[] s_LumaQ = { 16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
			18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99 };
		static readonly byte[] s_ChromaQ = { 17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
			99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99 };
		// Annex K.3 luminance tables, used for all three components.
		static readonly byte[] s_DcBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
		static readonly byte[] s_DcValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
		static readonly byte[] s_AcBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
		static readonly byte[] s_AcValues = {
			0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07,
			0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0,
			0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
			0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49,
			0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69,
			0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
			0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7,
			0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5,
			0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
			0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
			0xf9, 0xfa };
		static readonly float[,] s_Cos = MakeCos();

		static float[,] MakeCos()
		{
			var c = new float[8, 8];
			for (int u = 0; u < 8; u++)
				for (int x = 0; x < 8; x++)
					c[u, x] = (float)((u == 0 ? Math.Sqrt(0.5) : 1) / 2 * Math.Cos((2 * x + 1) * u * Math.PI / 16));
			return c;
		}

		/// <summary>Pixels are w*h, row by row from the bottom (Unity's order); alpha is dropped.</summary>
		internal static byte[] Encode(Color32[] pixels, int w, int h, int quality)
		{
			quality = Mathf.Clamp(quality, 1, 100);
			int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
			var q = new[] { Scale(s_LumaQ, scale), Scale(s_ChromaQ, scale) };

			var s = new MemoryStream();
			s.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 }, 0, 20);
			s.Write(new byte[] { 0xFF, 0xDB, 0, 132 }, 0, 4);
			for (int t = 0; t < 2; t++)
			{
				s.WriteByte((byte)t);
				for (int k = 0; k < 64; k++) s.WriteByte((byte)q[t][s_ZigZag[k]]);
			}
			s.Write(new byte[] { 0xFF, 0xC0, 0, 17, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1 }, 0, 19);
			s.Write(new byte[] { 0xFF, 0xC4, 0, 2 + 17 + 12 + 17 + 162 }, 0, 4);
			s.WriteByte(0x00); s.Write(s_DcBits, 0, 16); s.Write(s_DcValues, 0, s_DcValues.Length);
			s.WriteByte(0x10); s.Write(s_AcBits, 0, 16); s.Write(s_AcValues, 0, s_AcValues.Length);
			s.Write(new byte[] { 0xFF, 0xDA, 0, 12, 3, 1, 0, 2, 0, 3, 0, 0, 63, 0 }, 0, 14);

			ushort[] dcCode, acCode; byte[] dcSize, acSize;
			Codes(s_DcBits, s_DcValues, out dcCode, out dcSize);
			Codes(s_AcBits, s_AcValues, out acCode, out acSize);
			var bits = new BitWriter(s);
			var block = new float[3][] { new float[64], new float[64], new float[64] };
			var pred = new int[3];
			for (int by = 0; by < h; by += 8)
				for (int bx = 0; bx < w; bx += 8)
				{
					for (int y = 0; y < 8; y++)
						for (int x = 0; x < 8; x++)
						{
							int px = Math.Min(bx + x, w - 1), py = Math.Min(by + y, h - 1);
							Color32 c = pixels[(h - 1 - py) * w + px];
							block[0][y * 8 + x] = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b - 128;
							block[1][y * 8 + x] = -0.168736f * c.r - 0.331264f * c.g + 0.5f * c.b;
							block[2][y * 8 + x] = 0.5f * c.r - 0.418688f * c.g - 0.081312f * c.b;
						}
					for (int comp = 0; comp < 3; comp++)
					{
						int[] coef = Transform(block[comp], q[comp == 0 ? 0 : 1]);
						int diff = coef[0] - pred[comp];
						pred[comp] = coef[0];
						int cat = Category(diff);
						bits.Write(dcCode[cat], dcSize[cat]);
						bits.Write(Amplitude(diff, cat), cat);
						int run = 0;
						for (int k = 1; k < 64; k++)
						{
							int v = coef[s_ZigZag[k]];
							if (v == 0) { run++; continue; }
							for (; run > 15; run -= 16) bits.Write(acCode[0xF0], acSize[0xF0]);
							cat = Category(v);
							int sym = run << 4 | cat;
							bits.Write(acCode[sym], acSize[sym]);
							bits.Write(Amplitude(v, cat), cat);
							run = 0;
						}
						if (run > 0) bits.Write(acCode[0], acSize[0]);
					}
				}
			bits.Flush();
			s.WriteByte(0xFF); s.WriteByte(0xD9);
			return s.ToArray();
		}

		static int[] Scale(byte[] table, int scale)
		{
			var r = new int[64];
			for (int i = 0; i < 64; i++) r[i] = Mathf.Clamp((table[i] * scale + 50) / 100, 1, 255);
			return r;
		}

		/// <summary>2-D DCT of the block, divided by the quantizer and rounded (natural order).</summary>
		static int[] Transform(float[] f, int[] q)
		{
			var tmp = new float[64];
			for (int y = 0; y < 8; y++)
				for (int u = 0; u < 8; u++)
				{
					float sum = 0;
					for (int x = 0; x < 8; x++) sum += s_Cos[u, x] * f[y * 8 + x];
					tmp[y * 8 + u] = sum;
				}
			var r = new int[64];
			for (int v = 0; v < 8; v++)
				for (int u = 0; u < 8; u++)
				{
					float sum = 0;
					for (int y = 0; y < 8; y++) sum += s_Cos[v, y] * tmp[y * 8 + u];
					r[v * 8 + u] = (int)Math.Round(sum / q[v * 8 + u]);
				}
			return r;
		}

		static int Category(int v)
		{
			v = Math.Abs(v);
			int n = 0;
			while (v > 0) { n++; v >>= 1; }
			return n;
		}

		static int Amplitude(int v, int cat) { return v >= 0 ? v : v + (1 << cat) - 1; }

		/// <summary>Huffman codes from the list of code counts per length (T.81 Annex C).</summary>
		static void Codes(byte[] counts, byte[] values, out ushort[] code, out byte[] size)
		{
			code = new ushort[256];
			size = new byte[256];
			int c = 0, k = 0;
			for (int len = 1; len <= 16; len++)
			{
				for (int i = 0; i < counts[len - 1]; i++, k++, c++)
				{
					code[values[k]] = (ushort)c;
					size[values[k]] = (byte)len;
				}
				c <<= 1;
			}
		}

		class BitWriter
		{
			readonly Stream m_Out;
			int m_Buffer, m_Count;
			public BitWriter(Stream s) { m_Out = s; }
			public void Write(int value, int count)
			{
				for (int i = count - 1; i >= 0; i--)
				{
					m_Buffer = m_Buffer << 1 | (value >> i & 1);
					if (++m_Count == 8) Emit();
				}
			}
			void Emit()
			{
				m_Out.WriteByte((byte)m_Buffer);
				if (m_Buffer == 0xFF) m_Out.WriteByte(0);
				m_Buffer = 0;
				m_Count = 0;
			}
			/// <summary>Pads the last byte with one bits.</summary>
			public void Flush() { while (m_Count != 0) Write(1, 1); }
		}
	}
}
