using System.IO;

namespace ImageUtils
{
	public static class ImageUtils
	{
		/// <summary>
		/// Reads the size from a PNG or JPEG header without decoding the pixels; anything else throws.
		/// </summary>
		public static ImageSize GetDimensions(string path)
		{
			byte[] d = File.ReadAllBytes(path);
			// PNG: the signature, then the IHDR chunk with width and height as big-endian ints.
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				return new ImageSize(BigEndian(d, 16, 4), BigEndian(d, 20, 4));
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				// JPEG: walks the segments up to a start-of-frame marker, which holds height then width.
				int p = 2;
				while (p + 9 < d.Length)
				{
					if (d[p] != 0xFF)
					{
						throw new InvalidDataException("Broken JPEG segment in " + path);
					}
					byte marker = d[p + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						return new ImageSize(BigEndian(d, p + 7, 2), BigEndian(d, p + 5, 2));
					}
					p += 2 + BigEndian(d, p + 2, 2);
				}
			}
			throw new InvalidDataException("Not a PNG or JPEG file: " + path);
		}

		static int BigEndian(byte[] d, int offset, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
			{
				value = value << 8 | d[offset + i];
			}
			return value;
		}
	}
}
