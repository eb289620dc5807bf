namespace Ozeki.Media.Video.Imaging
{
	/// <summary>
	/// This class represents a resolution.
	/// </summary>
	public class Resolution
	{
		/// <summary>
		/// The width of the resolution  in pixels.
		/// </summary>
		public int Width { get; private set; }

		/// <summary>
		/// The height of the resolution in pixels.
		/// </summary>
		public int Height { get; private set; }

		/// <summary>
		/// Creates a default resolution.
		/// </summary>
		public Resolution(){}

		/// <summary>
		/// Creates a resolution with the specified properties.
		/// </summary>
		/// <param name="width">Width in pixels.</param>
		/// <param name="height">Height in pixles.</param>
		public Resolution(int width, int height)
		{
			// The size can be set only through a constructor. The parameterless one leaves it at
			// 0x0.
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Determines whether the specified object is equals with this resolution.
		/// </summary>
		/// <param name="obj">The object to compare with this Resolution.</param>
		/// <returns>Returns true if the resolutions are equal or returns 
		/// false if the another object or resolution is passed.</returns>
		public override bool Equals(object obj)
		{
			// Two resolutions are equal when both width and height match. Null or any other type
			// gives false.
			var resolution = obj as Resolution;
			if (resolution == null)
			{
				return false;
			}
			return resolution.Width == Width && resolution.Height == Height;
		}

		/// <summary>
		/// Returns a string that represents the current resolution.
		/// </summary>
		public override string ToString()
		{
			// For example, 640 by 480 gives "640x480".
			return $"{Width}x{Height}";
		}
	}
}
