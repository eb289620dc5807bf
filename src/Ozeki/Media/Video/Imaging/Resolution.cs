using System;

namespace Ozeki.Media.Video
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
		/// The width divided by the height; 0 for a resolution with no height.
		/// </summary>
		public double Ratio
		{
			get { return Height == 0 ? 0 : (double)Width / Height; }
		}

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

		public override int GetHashCode()
		{
			return Width * 65536 + Height;
		}

		/// <summary>
		/// Returns whichever of the two resolutions has the pixel count nearest to this one; the
		/// first on a tie.
		/// </summary>
		public Resolution GetClosest(Resolution first, Resolution second)
		{
			long pixels = (long)Width * Height;
			long firstDistance = Math.Abs((long)first.Width * first.Height - pixels);
			long secondDistance = Math.Abs((long)second.Width * second.Height - pixels);
			return secondDistance < firstDistance ? second : first;
		}

		public static bool operator ==(Resolution left, Resolution right)
		{
			if (ReferenceEquals(left, null))
				return ReferenceEquals(right, null);
			return left.Equals(right);
		}

		public static bool operator !=(Resolution left, Resolution right)
		{
			return !(left == right);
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
