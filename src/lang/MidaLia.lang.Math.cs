using System;

namespace MidaLia.lang
{
    /// <summary>
    /// Inside MidaLia.lang this class hides System.Math, so code here must qualify System.Math to
    /// reach the framework methods.
    /// </summary>
    public class Math
    {
        /// <summary>
        /// 求最小公值
        /// </summary>
        /// <param name="vals"></param>
        /// <returns></returns>
        public static int Min(params int[] vals)
        {
            // vals must hold at least one element. Comparing the first element with itself is
            // harmless.
            int s = vals[0];
            foreach (int i in vals)
            {
                if (s > i) s = i;
            }
            return s;
        }
        /// <summary>
        /// 求最大公值
        /// </summary>
        /// <param name="vals"></param>
        /// <returns></returns>
        public static int Max(params int[] vals)
        {
            // vals must hold at least one element, the same as in Min.
            int s = vals[0];
            foreach (int i in vals)
            {
                if (s < i) s = i;
            }
            return s;
        }
    }
}
