/*
 * Converts between HDF5 native type identifiers from Velox EMD files and one-byte Insite type
 * codes 1 to 9, as extension methods in both directions. For the nine listed types the two maps
 * mirror each other, and any other input throws.
 */
using System;
using HDF.PInvoke;

namespace CyraVan.VeloxParser
{
    public static class DataTypeMapper
    {
        /// <summary>
        /// Types are compared with H5T.equal rather than by identifier value, so a type id opened
        /// from a dataset still matches the native constant. A negative (error) result counts as no
        /// match. Checks run in order and the first match wins, so a 32-bit signed integer type
        /// yields 4.
        /// </summary>
        public static byte VeloxToInsiteMap(this long hdf5VeloxDataType)
        {

            if (H5T.equal(hdf5VeloxDataType, H5T.NATIVE_INT16) == 1)
                return 1;
            if (H5T.equal(hdf5VeloxDataType, H5T.NATIVE_FLOAT) == 1)
                return 2;
            if (H5T.equal(hdf5VeloxDataType, H5T.NATIVE_CHAR) == 1)
                return 3;
            if (H5T.equal(hdf5VeloxDataType, H5T.NATIVE_INT32) == 1)
                return 4;
            if (H5T.equal(hdf5VeloxDataType, H5T.NATIVE_INT8) == 1)
                return 5;
            if (H5T.equal(hdf5VeloxDataType, H5T.NATIVE_UINT16) == 1)
                return 6;
            if (H5T.equal(hdf5VeloxDataType, H5T.NATIVE_UINT32) == 1)
                return 7;
            if (H5T.equal(hdf5VeloxDataType, H5T.NATIVE_DOUBLE) == 1)
                return 8;
            if (H5T.equal(hdf5VeloxDataType, H5T.NATIVE_HBOOL) == 1)
                return 9;
            throw new Exception("Invalid data type in emd file");

        }

        public static long InsiteToVeloxMap(this byte insiteType)
        {
            
            // Each code returns the library's native type constant, so 1 gives H5T.NATIVE_INT16; 0
            // or anything above 9 falls through to the exception.
            switch (insiteType)
            {
                case 1:
                    return H5T.NATIVE_INT16;
                case 2:
                    return H5T.NATIVE_FLOAT;
                case 3:
                    return H5T.NATIVE_CHAR;
                case 4:
                    return H5T.NATIVE_INT32;
                case 5:
                    return H5T.NATIVE_INT8;
                case 6:
                    return H5T.NATIVE_UINT16;
                case 7:
                    return H5T.NATIVE_UINT32;
                case 8:
                    return H5T.NATIVE_DOUBLE;
                case 9:
                    return H5T.NATIVE_HBOOL;
            }
            throw new Exception("Invalid type for Insite data type");
        }


    }
}
