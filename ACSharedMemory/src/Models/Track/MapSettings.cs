/*
 * Holds the scale, offsets, size, margin, drawing size and image path of a track map, and raises
 * PropertyChanged whenever a property gets a value different from its current one. Each setter
 * stores the new value first and then calls SetField with that property's event args from Args, so
 * handlers already read the updated value.
 */
using System;
using System.ComponentModel;

namespace ACSharedMemory.Models.Track
{
	public class MapSettings : INotifyPropertyChanged
	{
		/// <summary>
		/// Targets the event's backing field, so subscribers are left out of binary serialization.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void SetField(PropertyChangedEventArgs eventArgs)
		{
			// Copying the delegate to a local means a handler removed between the null check and
			// the call cannot cause a null reference.
			var handler = PropertyChanged;
			handler?.Invoke(this, eventArgs);
		}

		private double _width;
		public double WIDTH
		{
			get => _width;
			set
			{
				// This is an exact double comparison, so assigning NaN raises the event every
				// time, because NaN never equals itself.
				if (_width == value) return;
				_width = value;
				SetField(Args.WIDTH);
			}
		}
		
		private double _height;
		public double HEIGHT
		{
			get => _height;
			set
			{
				if (_height == value) return;
				_height = value;
				SetField(Args.HEIGHT);
			}
		}
		
		private double _margin;
		public double MARGIN
		{
			get => _margin; 
			set
			{
				if (_margin == value) return;
				_margin = value;
				SetField(Args.MARGIN);
			}
		}
		
		private double _scaleFactor;
		public double SCALE_FACTOR
		{
			get => _scaleFactor;
			set
			{
				if (_scaleFactor == value) return;
				_scaleFactor = value;
				SetField(Args.SCALE_FACTOR);
			}
		}
		
		private double _xOffset;
		public double X_OFFSET
		{
			get => _xOffset;
			set
			{
				if (_xOffset == value) return;
				_xOffset = value;
				SetField(Args.X_OFFSET);
			}
		}
		
		private double _yOffset;
		public double Y_OFFSET
		{
			get => _yOffset;
			set
			{
				if (_yOffset == value) return;
				_yOffset = value;
				SetField(Args.Y_OFFSET);
			}
		}
		
		private double _zOffset;
		public double Z_OFFSET
		{
			get => _zOffset;
			set
			{
				if (_zOffset == value) return;
				_zOffset = value;
				SetField(Args.Z_OFFSET);
			}
		}

		private double _drawingSize;
		public double DRAWING_SIZE
		{
			get => _drawingSize;
			set
			{
				if (_drawingSize == value) return;
				_drawingSize = value;
				SetField(Args.DRAWING_SIZE);
			}
		}

		private string _mapImagePath;
		public string MapImagePath
		{
			get => _mapImagePath;
			set
			{
				// The comparison is ordinal and case-sensitive; assigning null when the path is
				// already null raises nothing.
				if (string.Equals(_mapImagePath, value, StringComparison.Ordinal))
					return;
				_mapImagePath = value;
				SetField(Args.MapImagePath);
			}
		}
	}
}
