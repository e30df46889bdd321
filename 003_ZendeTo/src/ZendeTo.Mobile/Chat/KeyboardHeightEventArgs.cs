/*
 * Event data that carries a keyboard height, fixed when the object is constructed.
 */
using System;
namespace ZendeTo
{
	public class KeyboardHeightEventArgs : EventArgs
	{
		double _height;

		public KeyboardHeightEventArgs(double height)
		{
			_height = height;
		}

		public double Height { get { return _height; } }
	}
}
