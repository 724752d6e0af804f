using System;

internal delegate bool _JniMarshal_PPBBBB_Z (IntPtr jnienv, IntPtr klass, sbyte p0, sbyte p1, sbyte p2, sbyte p3);
internal delegate bool _JniMarshal_PPBBB_Z (IntPtr jnienv, IntPtr klass, sbyte p0, sbyte p1, sbyte p2);
internal delegate bool _JniMarshal_PPBB_Z (IntPtr jnienv, IntPtr klass, sbyte p0, sbyte p1);
internal delegate bool _JniMarshal_PPB_Z (IntPtr jnienv, IntPtr klass, sbyte p0);
internal delegate int _JniMarshal_PPIIIIB_I (IntPtr jnienv, IntPtr klass, int p0, int p1, int p2, int p3, sbyte p4);
internal delegate int _JniMarshal_PPIII_I (IntPtr jnienv, IntPtr klass, int p0, int p1, int p2);
internal delegate int _JniMarshal_PPIILIL_I (IntPtr jnienv, IntPtr klass, int p0, int p1, IntPtr p2, int p3, IntPtr p4);
internal delegate int _JniMarshal_PPIILI_I (IntPtr jnienv, IntPtr klass, int p0, int p1, IntPtr p2, int p3);
internal delegate int _JniMarshal_PPII_I (IntPtr jnienv, IntPtr klass, int p0, int p1);
internal delegate bool _JniMarshal_PPII_Z (IntPtr jnienv, IntPtr klass, int p0, int p1);
internal delegate int _JniMarshal_PPILIL_I (IntPtr jnienv, IntPtr klass, int p0, IntPtr p1, int p2, IntPtr p3);
internal delegate int _JniMarshal_PPIL_I (IntPtr jnienv, IntPtr klass, int p0, IntPtr p1);
internal delegate int _JniMarshal_PPIZ_I (IntPtr jnienv, IntPtr klass, int p0, bool p1);
internal delegate int _JniMarshal_PPI_I (IntPtr jnienv, IntPtr klass, int p0);
internal delegate IntPtr _JniMarshal_PPI_L (IntPtr jnienv, IntPtr klass, int p0);
internal delegate void _JniMarshal_PPI_V (IntPtr jnienv, IntPtr klass, int p0);
internal delegate bool _JniMarshal_PPI_Z (IntPtr jnienv, IntPtr klass, int p0);
internal delegate bool _JniMarshal_PPJ_Z (IntPtr jnienv, IntPtr klass, long p0);
internal delegate int _JniMarshal_PPLIJ_I (IntPtr jnienv, IntPtr klass, IntPtr p0, int p1, long p2);
internal delegate int _JniMarshal_PPLILZ_I (IntPtr jnienv, IntPtr klass, IntPtr p0, int p1, IntPtr p2, bool p3);
/// <summary>
/// Serves both n_Read_arrayBIarrayI and n_Write_arrayBIarrayI: buffer reference, size, int-array
/// reference, int result.
/// </summary>
internal delegate int _JniMarshal_PPLIL_I (IntPtr jnienv, IntPtr klass, IntPtr p0, int p1, IntPtr p2);
internal delegate IntPtr _JniMarshal_PPLIL_L (IntPtr jnienv, IntPtr klass, IntPtr p0, int p1, IntPtr p2);
internal delegate int _JniMarshal_PPLIZ_I (IntPtr jnienv, IntPtr klass, IntPtr p0, int p1, bool p2);
internal delegate int _JniMarshal_PPLI_I (IntPtr jnienv, IntPtr klass, IntPtr p0, int p1);
internal delegate IntPtr _JniMarshal_PPLI_L (IntPtr jnienv, IntPtr klass, IntPtr p0, int p1);
/// <summary>
/// Fits ([B[BIII[I)I: two array references, three ints, then one array reference.
/// </summary>
internal delegate int _JniMarshal_PPLLIIIL_I (IntPtr jnienv, IntPtr klass, IntPtr p0, IntPtr p1, int p2, int p3, int p4, IntPtr p5);
internal delegate int _JniMarshal_PPLLILZ_I (IntPtr jnienv, IntPtr klass, IntPtr p0, IntPtr p1, int p2, IntPtr p3, bool p4);
internal delegate IntPtr _JniMarshal_PPLLL_L (IntPtr jnienv, IntPtr klass, IntPtr p0, IntPtr p1, IntPtr p2);
internal delegate IntPtr _JniMarshal_PPLL_L (IntPtr jnienv, IntPtr klass, IntPtr p0, IntPtr p1);
/// <summary>
/// Used by n_GetRxStatus_arrayI, whose single L is the Java int array.
/// </summary>
internal delegate int _JniMarshal_PPL_I (IntPtr jnienv, IntPtr klass, IntPtr p0);
internal delegate short _JniMarshal_PPL_S (IntPtr jnienv, IntPtr klass, IntPtr p0);
internal delegate void _JniMarshal_PPL_V (IntPtr jnienv, IntPtr klass, IntPtr p0);
internal delegate bool _JniMarshal_PPL_Z (IntPtr jnienv, IntPtr klass, IntPtr p0);
internal delegate bool _JniMarshal_PPSBB_Z (IntPtr jnienv, IntPtr klass, short p0, sbyte p1, sbyte p2);
internal delegate bool _JniMarshal_PPSS_Z (IntPtr jnienv, IntPtr klass, short p0, short p1);
internal delegate int _JniMarshal_PPS_I (IntPtr jnienv, IntPtr klass, short p0);
/// <summary>
/// Carries a JNI boolean as bool, which is how n_SetRxQuickResponse_Z receives it.
/// </summary>
internal delegate int _JniMarshal_PPZ_I (IntPtr jnienv, IntPtr klass, bool p0);
internal delegate void _JniMarshal_PPZ_V (IntPtr jnienv, IntPtr klass, bool p0);
internal delegate sbyte _JniMarshal_PP_B (IntPtr jnienv, IntPtr klass);
/// <summary>
/// Takes only the environment and the receiver. n_Init and n_Reset both use it, and for them klass
/// carries the Java this reference.
/// </summary>
internal delegate int _JniMarshal_PP_I (IntPtr jnienv, IntPtr klass);
internal delegate long _JniMarshal_PP_J (IntPtr jnienv, IntPtr klass);
internal delegate IntPtr _JniMarshal_PP_L (IntPtr jnienv, IntPtr klass);
internal delegate short _JniMarshal_PP_S (IntPtr jnienv, IntPtr klass);
internal delegate void _JniMarshal_PP_V (IntPtr jnienv, IntPtr klass);
internal delegate bool _JniMarshal_PP_Z (IntPtr jnienv, IntPtr klass);
