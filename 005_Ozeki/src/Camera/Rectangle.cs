using System;
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
	/// <summary>
	/// Represents rectangular 2D region. Used to set the cropping of the image.
	/// </summary>
	[DataContractAttribute(Name = "Rectangle", Namespace = "Ozeki.Camera")]
	public class Rectangle
	{
		/// <summary>
		/// Height coordinate of the 2D rectangle
		/// </summary>
		[DataMember]
		public float Height { get; private set; }
		
		/// <summary>
		/// X coordinate of the 2D rectangle
		/// </summary>
		[DataMember]
		public float X { get; private set; }

		/// <summary>
		/// Width coordinate of the 2D rectangle
		/// </summary>
		[DataMember]
		public float Width { get; private set; }
		
		/// <summary>
		/// Y coordinate of the 2D rectangle
		/// </summary>
		[DataMember]
		public float Y { get; private set; }

		public Rectangle() 
		{
		}
		
		/// <summary>
		/// The parameters are not converted: right is stored as Width and bottom as Height. (10,
		/// 20, 110, 220) gives X=10, Y=20, Width=110, Height=220.
		/// </summary>
		public Rectangle(float left, float top, float right, float bottom)
		{
			this.Height = bottom;
			this.Width = right;
			this.Y = top;
			this.X = left;
		}

        public override string ToString()
        {
            return String.Format("({0}, {1}, {2}, {3})", X, Y, Width, Height);
        }
	}
}
