// Stand-in for EasyEncryption (not the real library): MD5 of the UTF-8 text in lower-case hex.
using System;
using System.Text;

namespace EasyEncryption
{
	public static class MD5
	{
		public static string ComputeMD5Hash(string input)
		{
			return Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(input)));
		}
	}
}
