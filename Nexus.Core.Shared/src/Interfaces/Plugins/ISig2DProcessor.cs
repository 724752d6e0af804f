using System;
using System.Runtime.InteropServices;
using Nexus.Core.Shared.Parser;
using Nexus.Core.Signals;
using OpenCvSharp;

namespace Nexus.Core.Shared.Interfaces.Plugins
{
	public interface ISig2DProcessor : ISignalProcessor
	{
		Mat ImagePreprocess (Generic2DImage image);
		MatType InternalTypesMapping (byte dataType);





		/// <summary>
		/// Fits the image inside width × height while keeping its aspect ratio. For 1000×500 into
		/// 400×400, the height is 400/2 = 200, which fits, giving 400×200. For 500×1000, the height
		/// would be 800, which exceeds 400, so the result is 200×400.
		/// </summary>
		public Mat ImageResize (Mat m, int width, int height)
		{
			int originalWidth = m.Width;
			int originalHeight = m.Height;

			double aspectRatio = (double)originalWidth / originalHeight;

			// Calculate the target width and height
			int targetWidth = width;
			int targetHeight = (int)(width / aspectRatio);

			// Check if the calculated height exceeds the maximum allowed by the frame
			if (targetHeight > height)
			{
				targetHeight = height;
				targetWidth = (int)(height * aspectRatio);
			}

			// Resize the image using OpenCvSharp
			Mat resizedImage = new Mat();
			Cv2.Resize(m, resizedImage, new OpenCvSharp.Size(targetWidth, targetHeight));

			return resizedImage;
		}


		/// <summary>
		/// rawData must hold exactly rows × cols × bytes per pixel. For example, 100×200 CV_16UC1
		/// needs 40000 bytes.
		/// </summary>
		public Mat CreateMatFromRawData (byte[] rawData, ulong rows, ulong cols, uint imageDataType)
		{
			// Check if the parameters are not exceeding the maximum allowed value of int
			if (rows > int.MaxValue || cols > int.MaxValue)
				throw new ArgumentException($"The size of rawData exceed {int.MaxValue}. [width: {rows} | height: {cols}]");

			MatType matType = ParserUtils.GetMatType(imageDataType);

			int bytesPerPixel = GetBytesPerPixel(matType);

			// Check if rawData has the expected length
			if (rawData == null || rawData.Length != (int)rows * (int)cols * bytesPerPixel)
				throw new ArgumentException("The size of rawData does not match the specified dimensions.");


			// Convert rawData to a pointer
			GCHandle handle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
			try
			{
				// The pointer-backed Mat does not own the buffer. Clone copies it into Mat-owned
				// memory before the pin is released in finally.
				IntPtr ptr = handle.AddrOfPinnedObject();

				// Create the Mat object using the pointer
				var _image = Mat.FromPixelData((int)rows, (int)cols, matType, ptr);

				// Clone the Mat to make it safe for subsequent use after de-allocation
				return _image.Clone();
			}
			finally
			{
				// Unpin rawData
				handle.Free();
			}
		}


		/// <summary>
		/// Clamps the darkest lowPercent and brightest highPercent of pixels by rank. With 1000
		/// pixels, low 1 and high 2, values below sorted[10] become sorted[10], and values above
		/// sorted[979] become sorted[979]. A null percent leaves that side untouched. A lowPercent
		/// of 100 gives index 1000, and GetByIndex throws.
		/// </summary>
		public Mat TrimOutliersIndexBased (Mat image, double? lowPercent, double? highPercent)
		{
			var flattenImage = image.Clone().Reshape(1, image.Rows * image.Cols); // Flatten the image into a 1D array

			// Get sorted pixel values based on the image's Mat type
			Array sortedPixelValues = GetSortedPixelValuesByMatType(image);

			int totalPixels = sortedPixelValues.Length;

			int lowIndex = (int)(((lowPercent ?? 0) / 100.0) * totalPixels);
			int highIndex = (int)((1 - (highPercent ?? 0) / 100.0) * totalPixels);

			var processedImage = image.Clone();

			var thresholdedLowImage = new Mat(image.Rows, image.Cols, image.Type());
			var thresholdedHighImage = new Mat(image.Rows, image.Cols, image.Type());



			if (lowPercent.HasValue) // Outliers
			{
				double lowThreshold = GetByIndex(sortedPixelValues, lowIndex);
				Cv2.Compare(processedImage, lowThreshold, thresholdedLowImage, CmpTypes.LT); // in place threshold mask
				processedImage.SetTo(lowThreshold, thresholdedLowImage); // in place operation
			}

			if (highPercent.HasValue)
			{
				// highIndex - 1 keeps the index in range. A highPercent of 0 picks the maximum,
				// which changes nothing.
				double highThreshold = GetByIndex(sortedPixelValues, highIndex - 1);
				Cv2.Compare(processedImage, highThreshold, thresholdedHighImage, CmpTypes.GT); // in place threshold mask
				processedImage.SetTo(highThreshold, thresholdedHighImage); // in place operation					
			}

			return processedImage;
		}


		/// <summary>
		/// Same clamping, but the bounds are given as pixel values rather than ranks. A null bound
		/// leaves that side open.
		/// </summary>
		public Mat TrimOutliersPixelsValueBased (Mat image, double? levelsRangeBegin, double? levelsRangeEnd)
		{

			var processedImage = image.Clone();


			var thresholdedLowValueMask = new Mat(image.Rows, image.Cols, image.Type());
			var thresholdedHighValueMask = new Mat(image.Rows, image.Cols, image.Type());

			if (levelsRangeBegin != null)
			{
				Cv2.Compare(processedImage, levelsRangeBegin.Value, thresholdedLowValueMask, CmpTypes.LT); // in place threshold mask
				processedImage.SetTo(levelsRangeBegin.Value, thresholdedLowValueMask); // in place operation
			}

			if (levelsRangeEnd != null)
			{
				Cv2.Compare(processedImage, levelsRangeEnd.Value, thresholdedHighValueMask, CmpTypes.GT); // in place threshold mask
				processedImage.SetTo(levelsRangeEnd.Value, thresholdedHighValueMask); // in place operation					
			}

			return processedImage;
		}


		/// <summary>
		/// Min-max stretch to 0..65535 with 16-bit unsigned output. For input 10..20, 10 maps to 0
		/// and 20 maps to 65535.
		/// </summary>
		public Mat Normalize (Mat image)
		{
			Mat normalizedImage = new Mat(image.Rows, image.Cols, image.Type());

			OpenCvSharp.Cv2.Normalize(image, normalizedImage, 0, 65535, OpenCvSharp.NormTypes.MinMax, (int)MatType.CV_16UC1);

			return normalizedImage;
		}


		/// <summary>
		/// Bytes per channel times channels, so CV_16UC3 gives 6. Unlisted depths give 0.
		/// </summary>
		private int GetBytesPerPixel (MatType matType)
		{
			int channels = matType.Channels;
			int depth = matType.Depth;

			int bytesPerChannel;

			switch (depth)
			{
				case MatType.CV_8U:
				case MatType.CV_8S:
					bytesPerChannel = 1; // 8 bits = 1 byte
					break;
				case MatType.CV_16U:
				case MatType.CV_16S:
					bytesPerChannel = 2; // 16 bits = 2 bytes
					break;
				case MatType.CV_32S:
				case MatType.CV_32F:
					bytesPerChannel = 4; // 32 bits = 4 bytes
					break;
				case MatType.CV_64F:
					bytesPerChannel = 8; // 64 bits = 8 bytes
					break;
				default:
					bytesPerChannel = 0;
					break;
			}

			return bytesPerChannel * channels;
		}

		// Method to get sorted pixel values based on the Mat type
		private Array GetSortedPixelValuesByMatType (Mat flatImage)
		{
			int totalPixels = flatImage.Rows * flatImage.Cols;

			MatType matType = flatImage.Type();

			if (flatImage.Channels() == 1) // grayscale
			{
				// Handle standard single-channel types (CV_8U, CV_8S, CV_16U, CV_16S, CV_32S, CV_32F, CV_64F)
				switch ((int)matType)
				{
					case MatType.CV_8U:
					case MatType.CV_8S:
						{
							byte[] pixelValues = new byte[totalPixels];
							flatImage.GetArray(out pixelValues);
							Array.Sort(pixelValues);
							return pixelValues;
						}
					case MatType.CV_16U:
						{
							ushort[] pixelValues = new ushort[totalPixels];
							flatImage.GetArray(out pixelValues);
							Array.Sort(pixelValues);
							return pixelValues;
						}
					case MatType.CV_16S:
						{
							short[] pixelValues = new short[totalPixels];
							flatImage.GetArray(out pixelValues);
							Array.Sort(pixelValues);
							return pixelValues;
						}
					case MatType.CV_32S:
						{
							int[] pixelValues = new int[totalPixels];
							flatImage.GetArray(out pixelValues);
							Array.Sort(pixelValues);
							return pixelValues;
						}
					case MatType.CV_32F:
						{
							float[] pixelValues = new float[totalPixels];
							flatImage.GetArray(out pixelValues);
							Array.Sort(pixelValues);
							return pixelValues;
						}
					case MatType.CV_64F:
						{
							double[] pixelValues = new double[totalPixels];
							flatImage.GetArray(out pixelValues);
							Array.Sort(pixelValues);
							return pixelValues;
						}
					default:
						throw new NotSupportedException($"Unsupported Mat type: {matType}");
				}

			}
			else
			{
				throw new NotSupportedException("Multi-channel images are not supported. Please reshape to single channel first.");
			}
		}

		private double GetByIndex (Array pixelValues, int index)
		{
			if (index < 0 || index >= pixelValues.Length)
				throw new IndexOutOfRangeException($"Index {index} is out of range for pixel values array");

			// Handle standard single-channel types
			switch (pixelValues)
			{
				case byte[] byteArray:
					return byteArray[index];
				case sbyte[] sbyteArray:
					return sbyteArray[index];
				case ushort[] ushortArray:
					return ushortArray[index];
				case short[] shortArray:
					return shortArray[index];
				case int[] intArray:
					return intArray[index];
				case float[] floatArray:
					return floatArray[index];
				case double[] doubleArray:
					return doubleArray[index];

				default:
					throw new NotSupportedException($"Unsupported array type: {pixelValues.GetType().GetElementType()}");
			}
		}





	}
}
