/*
 * Caches how many names kDetail declares, as a byte.
 */
using System;

namespace SyvoRio.lib
{
    public class NSenum
    {
		public static Byte kDetailLength = (Byte)Enum.GetNames(typeof(kDetail)).Length;
	}
}
