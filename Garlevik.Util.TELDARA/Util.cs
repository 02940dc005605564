namespace Garlevik
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class Util
    {
        public static void Encipher(uint[] authSeed, ref uint[] encryptedSeed, string strkey, string strdelta)
        {
            uint[] numArray = FormatKey(strkey);
            uint num = Convert.ToUInt32(strdelta, 0x10);
            uint num2 = authSeed[0];
            uint num3 = authSeed[1];
            uint num4 = 0;
            uint num5 = numArray[0];
            uint num6 = numArray[1];
            uint num7 = numArray[2];
            uint num8 = numArray[3];
            for (uint i = 0x20; i-- != 0x00000000; )
            {
                num4 += num;
                num2 += (((num3 << 4) + num5) ^ (num3 + num4)) ^ ((num3 >> 5) + num6);
                num3 += (((num2 << 4) + num7) ^ (num2 + num4)) ^ ((num2 >> 5) + num8);
            }
            encryptedSeed[0] = num2;
            encryptedSeed[1] = num3;
        }

        public static void Decipher(uint[] encryptedSeed, ref uint[] decipheredSeed, string strkey, string strdelta)
        {
            uint[] numArray = FormatKey(strkey);
            uint num = Convert.ToUInt32(strdelta, 0x10);
            uint num2 = encryptedSeed[0];
            uint num3 = encryptedSeed[1];
            uint num4 = 0xc6ef3720;
            uint num5 = numArray[0];
            uint num6 = numArray[1];
            uint num7 = numArray[2];
            uint num8 = numArray[3];
            for (uint i = 0x20; i-- != 0x00000000; )
            {
                num3 -= (((num2 << 4) + num7) ^ (num2 + num4)) ^ ((num2 >> 5) + num8);
                num2 -= (((num3 << 4) + num5) ^ (num3 + num4)) ^ ((num3 >> 5) + num6);
                num4 -= num;
            }
            decipheredSeed[0] = num2;
            decipheredSeed[1] = num3;
        }

        private static uint[] FormatKey(string key)
        {
            if (key.Length == 0)
            {
                throw new ArgumentException("Key must be between 1 and 16 characters in length");
            }
            string[] strArray = key.Split(new char[] { ' ' });
            uint[] numArray = new uint[strArray.Length];
            int index = 0;
            foreach (string str in strArray)
            {
                numArray[index++] = Convert.ToUInt32(str, 0x10);
            }
            return numArray;
        }

        public static byte[] ReverseBytes(byte[] inArray, int start, int count)
        {
            byte num;
            int index = (start + count) - 1;
            for (int i = start; i < (start + (count / 2)); i++)
            {
                num = inArray[i];
                inArray[i] = inArray[index];
                inArray[index] = num;
                index--;
            }
            return inArray;
        }

        public static int Read(object o, byte[] data, int startIndex, ByteOrder byteOrder, bool inherit)
        {
            byte[] dst;
            IList<PropertyInfo> properties = GetProperties(o, inherit);
            foreach (PropertyInfo info in properties)
            {
                string str;
                object obj3 = null;
                if (info.PropertyType.IsEnum)
                {
                    obj3 = GetValue(info.PropertyType, info.GetValue(o, null));
                }
                else
                {
                    obj3 = info.GetValue(o, null);
                }
                if (obj3 is int)
                {
                    dst = ExtractBytes(data, startIndex, byteOrder, 4);
                    info.SetValue(o, BitConverter.ToInt32(dst, 0), null);
                    startIndex += 4;
                    continue;
                }
                if (obj3 is uint)
                {
                    dst = ExtractBytes(data, startIndex, byteOrder, 4);
                    info.SetValue(o, BitConverter.ToUInt32(dst, 0), null);
                    startIndex += 4;
                    continue;
                }
                if (obj3 is short)
                {
                    dst = ExtractBytes(data, startIndex, byteOrder, 2);
                    info.SetValue(o, BitConverter.ToInt16(dst, 0), null);
                    startIndex += 2;
                    continue;
                }
                if (obj3 is ushort)
                {
                    dst = ExtractBytes(data, startIndex, byteOrder, 2);
                    info.SetValue(o, BitConverter.ToUInt16(dst, 0), null);
                    startIndex += 2;
                    continue;
                }
                if (obj3 is byte)
                {
                    info.SetValue(o, data[startIndex], null);
                    startIndex++;
                    continue;
                }
                if (obj3 is byte[])
                {
                    int length = ((byte[]) obj3).Length;
                    Array.Copy(data, startIndex, (byte[]) obj3, 0, length);
                    startIndex += length;
                    continue;
                }
                if (obj3 is string)
                {
                    if ((data.Length > 1) && (startIndex < data.Length))
                    {
                        str = new ASCIIEncoding().GetString(data, startIndex, (data.Length - 1) - startIndex);
                        info.SetValue(o, str.Contains("\0") ? str.Remove(str.IndexOf('\0', 0)) : str, null);
                    }
                    else
                    {
                        info.SetValue(o, null, null);
                    }
                    startIndex++;
                    continue;
                }
                if (obj3 is Array)
                {
                    foreach (object obj2 in (Array) obj3)
                    {
                        startIndex = Read(obj2, data, startIndex, ByteOrder.BigEndian, false);
                    }
                }
            }
            return startIndex;
        }

        public static int Write(object o, byte[] data, int startIndex, ByteOrder byteOrder, bool inherit)
        {
            byte[] buffer;
            IList<PropertyInfo> properties = GetProperties(o, inherit);
            foreach (PropertyInfo info in properties)
            {
                object obj2 = null;
                if (info.PropertyType.IsEnum)
                {
                    obj2 = GetValue(info.PropertyType, info.GetValue(o, null));
                }
                else
                {
                    obj2 = info.GetValue(o, null);
                }
                if (obj2 is int)
                {
                    buffer = BitConverter.GetBytes((int) obj2);
                    ReverseBytes(buffer, byteOrder);
                    Array.Copy(buffer, 0, data, startIndex, 4);
                    startIndex += 4;
                    continue;
                }
                if (obj2 is uint)
                {
                    buffer = BitConverter.GetBytes((uint) obj2);
                    ReverseBytes(buffer, byteOrder);
                    Array.Copy(buffer, 0, data, startIndex, 4);
                    startIndex += 4;
                    continue;
                }
                if (obj2 is ushort)
                {
                    buffer = BitConverter.GetBytes((ushort) obj2);
                    ReverseBytes(buffer, byteOrder);
                    Array.Copy(buffer, 0, data, startIndex, 2);
                    startIndex += 2;
                    continue;
                }
                if (obj2 is byte)
                {
                    data[startIndex] = (byte) obj2;
                    startIndex++;
                    continue;
                }
                if (obj2 is byte[])
                {
                    buffer = (byte[]) obj2;
                    Array.Copy(buffer, 0, data, startIndex, buffer.Length);
                    startIndex += buffer.Length;
                }
            }
            return startIndex;
        }

        private static IList<PropertyInfo> GetProperties(object o, bool inherit)
        {
            Type type = o.GetType();
            List<PropertyInfo> collection = new List<PropertyInfo>();
            if (inherit)
            {
                for (Type type2 = type.BaseType; type2 != null; type2 = type2.BaseType)
                {
                    collection.InsertRange(0, type2.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public));
                }
            }
            collection.InsertRange(0, type.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public));
            SortedList<ushort, PropertyInfo> list2 = new SortedList<ushort, PropertyInfo>();
            foreach (PropertyInfo info2 in collection)
            {
                object[] customAttributes = info2.GetCustomAttributes(false);
                object obj2 = Array.Find<object>(customAttributes, new Predicate<object>(IsStructField));
                if (obj2 != null)
                {
                    list2.Remove(((StructField) obj2).Order);
                    list2.Add(((StructField) obj2).Order, info2);
                }
            }
            return list2.Values;
        }

        private static bool IsStructField(object o)
        {
            return (o is StructField);
        }

        private static object GetValue(Type enumType, object enumVal)
        {
            Type underlyingType = Enum.GetUnderlyingType(enumType);
            object val = null;
            if (underlyingType == typeof(int))
            {
                return (int) enumVal;
            }
            if (underlyingType == typeof(uint))
            {
                return (uint) enumVal;
            }
            if (underlyingType == typeof(ushort))
            {
                return (ushort) enumVal;
            }
            if (underlyingType == typeof(byte))
            {
                return (byte) enumVal;
            }
            return val;
        }

        public static byte[] ExtractBytes(byte[] data, int startIndex, ByteOrder byteOrder, int length)
        {
            byte[] destinationArray = new byte[length];
            Array.Copy(data, startIndex, destinationArray, 0, length);
            if (((byteOrder == ByteOrder.BigEndian) && BitConverter.IsLittleEndian) || ((byteOrder == ByteOrder.LittleEndian) && !BitConverter.IsLittleEndian))
            {
                return ReverseBytes(destinationArray);
            }
            return destinationArray;
        }

        public static byte[] ReverseBytes(byte[] inArray, ByteOrder byteOrder)
        {
            if (((byteOrder == ByteOrder.BigEndian) && BitConverter.IsLittleEndian) || ((byteOrder == ByteOrder.LittleEndian) && !BitConverter.IsLittleEndian))
            {
                ReverseBytes(inArray);
            }
            return inArray;
        }

        public static byte[] ReverseBytes(byte[] inArray)
        {
            byte num;
            int index = inArray.Length - 1;
            for (int i = 0; i < (inArray.Length / 2); i++)
            {
                num = inArray[i];
                inArray[i] = inArray[index];
                inArray[index] = num;
                index--;
            }
            return inArray;
        }

        public static bool Compare(byte[] a, byte[] b)
        {
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static IPAddress GetIPAddress(byte networkID, int garlevikID)
        {
            int num = networkID;
            int hostAddress = (num << 0x18) | garlevikID;
            long num3 = IPAddress.HostToNetworkOrder(hostAddress);
            num3 = num3 & 0xffffffffL;
            return new IPAddress(num3);
        }

        public static int AddRoute(string ip1, string mask, string ip2, bool persistent)
        {
            return RouteCommand(true, persistent, ip1, mask, ip2);
        }

        public static int DeleteRoute(string ip1, string mask, bool persistent)
        {
            return RouteCommand(false, persistent, ip1, mask, string.Empty);
        }

        private static int RouteCommand(bool add, bool persistent, string ip1, string mask, string ip2)
        {
            string str = string.Empty;
            ip1 = ip1.Replace(" ", string.Empty);
            mask = mask.Replace(" ", string.Empty);
            ip2 = ip2.Replace(" ", string.Empty);
            if (!ValidIP(ip1) || !ValidIP(mask) || ((ip2.Length > 0) && !ValidIP(ip2)))
            {
                return -1;
            }
            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = "route";
            process.StartInfo.Arguments = (persistent ? "-p " : string.Empty) + (add ? "add" : "delete") + " " + ip1 + " mask " + mask + " " + ip2;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.StandardOutputEncoding = Encoding.ASCII;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.StandardErrorEncoding = Encoding.ASCII;
            process.Start();
            str = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }

        public static string RoutePrint()
        {
            string str = string.Empty;
            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = "route";
            process.StartInfo.Arguments = "print";
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.StandardOutputEncoding = Encoding.ASCII;
            process.Start();
            return process.StandardOutput.ReadToEnd();
        }

        public static string IncreaseNetNumber(string ip)
        {
            string[] separator = new string[] { "." };
            string[] strArray2 = ip.Split(separator, StringSplitOptions.None);
            byte num = Convert.ToByte(strArray2[0]);
            num = (byte) (num + 1);
            strArray2[0] = num.ToString();
            return string.Join(separator[0], strArray2);
        }

        public static string IntOnly(string val)
        {
            string str = val;
            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    int.Parse(str);
                }
                return str;
            }
            catch (Exception)
            {
                return str.Substring(0, val.Length - 1);
            }
        }

        public static bool ValidIP(string str)
        {
            bool flag = false;
            if (str != null)
            {
                string str2 = "(0|[1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])";
                string pattern = "^" + str2 + @"\." + str2 + @"\." + str2 + @"\." + str2 + "$";
                Regex regex = new Regex(pattern);
                flag = regex.IsMatch(str);
            }
            return flag;
        }

        public static bool ValidPartialIP(string str, int numOfBunches)
        {
            bool flag = false;
            if (str != null)
            {
                string str2 = "(0|[1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])";
                string[] strArray = new string[7];
                string[] strArray2 = new string[9];
                strArray2[0] = "^";
                strArray2[1] = str2;
                strArray2[2] = @"\.";
                strArray2[3] = str2;
                strArray2[4] = @"\.";
                strArray2[5] = str2;
                strArray2[6] = @"\.";
                strArray2[7] = str2;
                strArray2[8] = "$";
                strArray[0] = string.Concat(strArray2);
                strArray[1] = "^" + str2 + @"\." + str2 + @"\." + str2 + @"\.$";
                strArray[2] = "^" + str2 + @"\." + str2 + @"\." + str2 + "$";
                strArray[3] = "^" + str2 + @"\." + str2 + @"\.$";
                strArray[4] = "^" + str2 + @"\." + str2 + "$";
                strArray[5] = "^" + str2 + @"\.$";
                strArray[6] = "^" + str2 + "$";
                string[] strArray3 = strArray;
                for (int i = 2 * (4 - numOfBunches); !flag && (i < strArray3.Length); i++)
                {
                    Regex regex = new Regex(strArray3[i]);
                    flag = regex.IsMatch(str);
                }
            }
            return flag;
        }

        public static string ValidID(string val)
        {
            string s = val;
            if (!string.IsNullOrEmpty(s))
            {
                int num = 0;
                try
                {
                    num = Convert.ToInt32(s);
                    if ((num < 1) || (num > 16776415))
                    {
                        s = s.Substring(0, val.Length - 1);
                    }
                }
                catch (Exception)
                {
                    s = s.Substring(0, val.Length - 1);
                }
            }
            return s;
        }

        public static string ValidNetID(string val)
        {
            string s = val;
            if (!string.IsNullOrEmpty(s))
            {
                byte num = 0;
                try
                {
                    num = Convert.ToByte(s);
                    if ((num < 1) || (num > 0x7e))
                    {
                        s = s.Substring(0, val.Length - 1);
                    }
                }
                catch (Exception)
                {
                    s = s.Substring(0, val.Length - 1);
                }
            }
            return s;
        }

        public static string ValidGrpNetID(string val)
        {
            string s = val;
            if (!string.IsNullOrEmpty(s))
            {
                byte num = 0;
                try
                {
                    num = Convert.ToByte(s);
                    if ((num < 0xe1) || (num > 0xef))
                    {
                        s = s.Substring(0, val.Length - 1);
                    }
                }
                catch (Exception)
                {
                    s = s.Substring(0, val.Length - 1);
                }
            }
            return s;
        }

        public static string ValidPartialGrpNetID(string val)
        {
            string s = val;
            if (!string.IsNullOrEmpty(s))
            {
                byte num = 0;
                try
                {
                    num = Convert.ToByte(s);
                    string pattern = @"^(2|2[2-3]|22[5-9]|23[0-9])$";
                    Regex regex = new Regex(pattern);
                    if (!regex.IsMatch(s))
                    {
                        s = s.Substring(0, val.Length - 1);
                    }
                }
                catch (Exception)
                {
                    s = s.Substring(0, val.Length - 1);
                }
            }
            return s;
        }

        public static int IPInNumber(string ip)
        {
            int num = 0;
            string[] separator = new string[] { "." };
            string[] strArray = ip.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < strArray.Length; i++)
            {
                int num2 = Convert.ToInt32(strArray[i]);
                num += num2 << (8 * (3 - i));
            }
            return num;
        }

        public static ushort CalculateHeaderIpChecksum(byte[] header, int start, int length)
        {
            ushort num;
            long num2 = 0L;
            for (int i = start; i < (length + start); i += 2)
            {
                num = (ushort) (((header[i] << 8) & 0xff00) + (header[i + 1] & 0xff));
                num2 += num;
            }
            while ((num2 >> 0x10) > 0x0000000000000000L)
            {
                num2 = (num2 & 0xffffL) + (num2 >> 0x10);
            }
            num2 = ~num2;
            return (ushort) num2;
        }
    }

    public enum ByteOrder
    {
        Determine,
        LittleEndian,
        BigEndian
    }
}
