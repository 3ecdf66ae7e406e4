/*
 * Holds a width and height pair that prints as "width,height", for example "700,540".
 */
using UnityEngine;

namespace ImageUtils 
{
	public class ImageSize {
		public int width, height;
		public ImageSize(int w, int h) {
			this.width = w;
			this.height = h;
		}

		override public string ToString() {
			return width + "," + height;
		}
	}
}
