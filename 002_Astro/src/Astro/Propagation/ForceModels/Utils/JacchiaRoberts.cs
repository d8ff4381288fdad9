namespace Astro.Propagation.ForceModels.Utils
{
    /// <summary>
    /// Temperature variation coefficients.
    /// </summary>
    public static class JacchiaRoberts
    {
        // temerature variation coefficients
        private static readonly double[] N2 =
        {
            1.093155E+001, 1.186783E-003, -1.677341E-006, 1.420228E-009,
            -7.139785E-013, 1.969715E-016, -2.296182E-020
        };
        /// <summary>
        /// Each species array holds seven coefficients, and Delta below stores them as rows in the
        /// order N2, Ar, He, O2, O, so Ar is row 1.
        /// </summary>
        private static readonly double[] Ar =
        {
            8.049405000E+000, 2.382822000E-003, -3.391366000E-006, 2.909714000E-009,
            -1.481702000E-012, 4.127600000E-016, -4.837461000E-020
        };
        /// <summary>
        /// The seventh He coefficient is zero, which keeps every row at seven entries.
        /// </summary>
        private static readonly double[] He =
        {
            7.646886000E+000, -4.383486000E-004, 4.694319000E-007, -2.894886000E-010,
            9.451989000E-014, -1.270838000E-017, 0
        };
        /// <summary>
        /// O2 is row 3 of Delta.
        /// </summary>
        private static readonly double[] O2 =
        {
            9.924237000E+000, 1.600311000E-003, -2.274761000E-006, 1.938454000E-009,
            -9.782183000E-013, 2.698450000E-016, -3.131808000E-020
        };
        /// <summary>
        /// O is row 4. These arrays must stay declared above Delta, because static initializers run
        /// in textual order and Delta would otherwise hold null rows.
        /// </summary>
        private static readonly double[] O =
        {
            1.097083000E+001, 6.118742000E-005, -1.165003000E-007, 9.239354000E-011,
            -3.490739000E-014, 5.116298000E-018, 0
        };

        /// <summary>
        /// matrix of temperature variation constants.
        /// </summary>
        public static double[][] Delta =
        {
            N2, Ar, He, O2, O
        };
    }
}
