using System;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace MidaLia.lang
{
    /// <summary>
    /// 随机算法工具
    /// </summary>
    public class R
    {
        /// <summary>
        /// 获取4位随机数
        /// </summary>
        /// <returns></returns>
        public static string Random()
        {
            return Random(4);
        }
  
        /// <summary>
        /// 获取指定位随机数
        /// </summary>
        /// <returns></returns>
        public static string Random(int length)
        {
            // Each call takes a seed of its own, so calls in the same millisecond differ.
            Random ro = new Random(Guid.NewGuid().GetHashCode());
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                // Each position is a digit from 0 to 9 and leading zeros are kept, for example
                // "0472".
                s.Append(ro.Next(10) + "");
            }
            return s.ToString();
        }
        /// <summary>
        /// 获取一定范围内的随机数
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static int Random(int start, int end)
        {
            Random ro = new Random(Guid.NewGuid().GetHashCode());
            // end is exclusive. start greater than end throws ArgumentOutOfRangeException.
            return ro.Next(start,end);
            
        }
        /// <summary>
        /// 随机返回真或假
        /// </summary>
        /// <returns></returns>
        public static bool Maybe()
        {
            Random ro = new Random(Guid.NewGuid().GetHashCode());
            // Next(2) yields 0 or 1, and 0 maps to true.
            int abl = ro.Next(2);
            Debug.Write(abl);
            if (abl == 0) return true;
            return false;
        }
        /// <summary>
        /// 按可能性随机返回真
        /// </summary>
        /// <param name="possible">可能性</param>
        /// <returns></returns>
        public static bool Maybe(int possible)
        {
            Random ro = new Random(Guid.NewGuid().GetHashCode());
            // Returns true with probability 1/possible, for example 25% for 4. Random.Next gives 0
            // for both 0 and 1, so those values always return true.
            int abl = ro.Next(possible);
            if (abl == 0) return true;
            return false;
        }
    }
}
