/*
 * Static helpers for three jobs: a two-word block cipher keyed by hex strings, a reflection-driven
 * packer that copies StructField-marked properties to and from byte buffers, and text, address and
 * routing helpers for IPv4 plus a header checksum. Read and Write both take their field sequence
 * from GetProperties. Both use GetValue to turn enum properties into their underlying integer
 * types. Each returns the offset just past the last byte it handled, so calls can be chained over
 * one buffer. Byte swapping happens only when the requested ByteOrder differs from the machine's
 * order.
 */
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
        /// <summary>
        /// Runs the TEA round structure over authSeed[0..1] and writes the result into
        /// encryptedSeed, which must already hold at least two elements. strkey must hold at least
        /// four space-separated hex words, and strdelta is a hex number added to the running sum
        /// each round.
        /// </summary>
        public static void Encipher(uint[] authSeed, ref uint[] encryptedSeed, string strkey, string strdelta)
        {
            uint[] key = FormatKey(strkey);
            uint delta = Convert.ToUInt32(strdelta, 0x10);
            uint v0 = authSeed[0];
            uint v1 = authSeed[1];
            uint sum = 0;
            uint k0 = key[0];
            uint k1 = key[1];
            uint k2 = key[2];
            uint k3 = key[3];
            // Runs exactly 32 rounds: i starts at 0x20 and the body runs while the
            // post-decremented value is non-zero.
            for (uint i = 0x20; i-- != 0; )
            {
                sum += delta;
                // All arithmetic wraps modulo 2^32 in the default unchecked context. v1's update
                // below uses the v0 just computed, and Decipher depends on that order.
                v0 += (((v1 << 4) + k0) ^ (v1 + sum)) ^ ((v1 >> 5) + k1);
                v1 += (((v0 << 4) + k2) ^ (v0 + sum)) ^ ((v0 >> 5) + k3);
            }
            encryptedSeed[0] = v0;
            encryptedSeed[1] = v1;
        }

        public static void Decipher(uint[] encryptedSeed, ref uint[] decipheredSeed, string strkey, string strdelta)
        {
            uint[] key = FormatKey(strkey);
            uint delta = Convert.ToUInt32(strdelta, 0x10);
            uint v0 = encryptedSeed[0];
            uint v1 = encryptedSeed[1];
            // Starts from the sum Encipher holds after its last round, delta times 32 with
            // wrap-around, so the rounds can be undone in reverse.
            uint sum = delta * 0x20;
            uint k0 = key[0];
            uint k1 = key[1];
            uint k2 = key[2];
            uint k3 = key[3];
            for (uint i = 0x20; i-- != 0; )
            {
                // v1 is undone before v0 because Encipher changed v0 first in each round; swapping
                // these lines would stop decryption from inverting encryption.
                v1 -= (((v0 << 4) + k2) ^ (v0 + sum)) ^ ((v0 >> 5) + k3);
                v0 -= (((v1 << 4) + k0) ^ (v1 + sum)) ^ ((v1 >> 5) + k1);
                sum -= delta;
            }
            decipheredSeed[0] = v0;
            decipheredSeed[1] = v1;
        }

        /// <summary>
        /// Splits the key on single spaces and parses each word as hex, so "1 2 A FF" gives {1, 2,
        /// 10, 255}. An empty key throws ArgumentException. Callers read four words, so fewer than
        /// four throws IndexOutOfRangeException there, and two adjacent spaces produce an empty
        /// word that Convert rejects.
        /// </summary>
        private static uint[] FormatKey(string key)
        {
            if (key.Length == 0)
            {
                throw new ArgumentException("Key must be between 1 and 16 characters in length");
            }
            string[] words = key.Split(new char[] { ' ' });
            uint[] keyWords = new uint[words.Length];
            int index = 0;
            foreach (string word in words)
            {
                keyWords[index++] = Convert.ToUInt32(word, 0x10);
            }
            return keyWords;
        }

        /// <summary>
        /// Reverses count bytes in place starting at start and returns the same array. For start 2
        /// and count 4 it swaps 2 with 5 and 3 with 4; with an odd count the middle byte stays put.
        /// </summary>
        public static byte[] ReverseBytes(byte[] inArray, int start, int count)
        {
            byte temp;
            int index = (start + count) - 1;
            for (int i = start; i < (start + (count / 2)); i++)
            {
                temp = inArray[i];
                inArray[i] = inArray[index];
                inArray[index] = temp;
                index--;
            }
            return inArray;
        }

        /// <summary>
        /// Fills o's StructField properties, in Order sequence, from data starting at startIndex,
        /// and returns the next unread offset. The type read for each property comes from its
        /// current value, not its declared type. A null reference-type property is therefore
        /// skipped without moving the offset, and a byte[] property must already be allocated to
        /// the length to copy.
        /// </summary>
        public static int Read(object o, byte[] data, int startIndex, ByteOrder byteOrder, bool inherit)
        {
            byte[] bytes;
            IList<PropertyInfo> properties = GetProperties(o, inherit);
            foreach (PropertyInfo info in properties)
            {
                string text;
                object value = null;
                if (info.PropertyType.IsEnum)
                {
                    // For an enum property, GetValue converts the value to its underlying type so
                    // the integer branches below can match. Underlying types other than int, uint,
                    // ushort or byte come back null and the property is skipped.
                    value = GetValue(info.PropertyType, info.GetValue(o, null));
                }
                else
                {
                    value = info.GetValue(o, null);
                }
                if (value is int)
                {
                    // ExtractBytes returns a fresh copy already swapped to machine order, so
                    // BitConverter can read it from index 0.
                    bytes = ExtractBytes(data, startIndex, byteOrder, 4);
                    info.SetValue(o, BitConverter.ToInt32(bytes, 0), null);
                    startIndex += 4;
                    continue;
                }
                if (value is uint)
                {
                    bytes = ExtractBytes(data, startIndex, byteOrder, 4);
                    info.SetValue(o, BitConverter.ToUInt32(bytes, 0), null);
                    startIndex += 4;
                    continue;
                }
                if (value is short)
                {
                    bytes = ExtractBytes(data, startIndex, byteOrder, 2);
                    info.SetValue(o, BitConverter.ToInt16(bytes, 0), null);
                    startIndex += 2;
                    continue;
                }
                if (value is ushort)
                {
                    bytes = ExtractBytes(data, startIndex, byteOrder, 2);
                    info.SetValue(o, BitConverter.ToUInt16(bytes, 0), null);
                    startIndex += 2;
                    continue;
                }
                if (value is byte)
                {
                    info.SetValue(o, data[startIndex], null);
                    startIndex++;
                    continue;
                }
                if (value is byte[])
                {
                    // Must be tested before the general Array case, since a byte[] is also an
                    // Array. The bytes are copied into the existing array rather than into a new
                    // one.
                    int length = ((byte[]) value).Length;
                    Array.Copy(data, startIndex, (byte[]) value, 0, length);
                    startIndex += length;
                    continue;
                }
                if (value is string)
                {
                    // Decodes ASCII from startIndex up to, but not including, the buffer's last
                    // byte, then cuts at the first NUL. For data "AB\0C" plus a final byte, read
                    // from 0, the text is "AB".
                    if ((data.Length > 1) && (startIndex < data.Length))
                    {
                        text = new ASCIIEncoding().GetString(data, startIndex, (data.Length - 1) - startIndex);
                        info.SetValue(o, text.Contains("\0") ? text.Remove(text.IndexOf('\0', 0)) : text, null);
                    }
                    else
                    {
                        info.SetValue(o, null, null);
                    }
                    startIndex++;
                    continue;
                }
                if (value is Array)
                {
                    // Each element is read in place by a recursive call, always big-endian and
                    // without inherited properties, whatever byteOrder and inherit were passed in.
                    foreach (object element in (Array) value)
                    {
                        startIndex = Read(element, data, startIndex, ByteOrder.BigEndian, false);
                    }
                }
            }
            return startIndex;
        }

        /// <summary>
        /// Mirror of Read: writes o's StructField properties into data from startIndex in Order
        /// sequence and returns the offset after the last written byte. data must be large enough.
        /// Strings, other arrays and null values are skipped without moving the offset.
        /// </summary>
        public static int Write(object o, byte[] data, int startIndex, ByteOrder byteOrder, bool inherit)
        {
            byte[] buffer;
            IList<PropertyInfo> properties = GetProperties(o, inherit);
            foreach (PropertyInfo info in properties)
            {
                object value = null;
                if (info.PropertyType.IsEnum)
                {
                    value = GetValue(info.PropertyType, info.GetValue(o, null));
                }
                else
                {
                    value = info.GetValue(o, null);
                }
                if (value is int)
                {
                    buffer = BitConverter.GetBytes((int) value);
                    // Swaps the little buffer in place only when byteOrder differs from the
                    // machine's order, so the bytes land in data in the requested order.
                    ReverseBytes(buffer, byteOrder);
                    Array.Copy(buffer, 0, data, startIndex, 4);
                    startIndex += 4;
                    continue;
                }
                if (value is uint)
                {
                    buffer = BitConverter.GetBytes((uint) value);
                    ReverseBytes(buffer, byteOrder);
                    Array.Copy(buffer, 0, data, startIndex, 4);
                    startIndex += 4;
                    continue;
                }
                if (value is short)
                {
                    buffer = BitConverter.GetBytes((short) value);
                    ReverseBytes(buffer, byteOrder);
                    Array.Copy(buffer, 0, data, startIndex, 2);
                    startIndex += 2;
                    continue;
                }
                if (value is ushort)
                {
                    buffer = BitConverter.GetBytes((ushort) value);
                    ReverseBytes(buffer, byteOrder);
                    Array.Copy(buffer, 0, data, startIndex, 2);
                    startIndex += 2;
                    continue;
                }
                if (value is byte)
                {
                    data[startIndex] = (byte) value;
                    startIndex++;
                    continue;
                }
                if (value is byte[])
                {
                    buffer = (byte[]) value;
                    Array.Copy(buffer, 0, data, startIndex, buffer.Length);
                    startIndex += buffer.Length;
                }
            }
            return startIndex;
        }

        /// <summary>
        /// Collects properties declared on o's type and, when inherit is set, on every base type,
        /// then keys them by StructField.Order so the result comes back in ascending Order.
        /// Properties without the attribute are dropped.
        /// </summary>
        private static IList<PropertyInfo> GetProperties(object o, bool inherit)
        {
            Type type = o.GetType();
            List<PropertyInfo> collection = new List<PropertyInfo>();
            if (inherit)
            {
                // Each base type is inserted at the front, so for D deriving from B the list
                // becomes D's properties, then those of object, then B's.
                for (Type baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                {
                    collection.InsertRange(0, baseType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public));
                }
            }
            collection.InsertRange(0, type.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public));
            SortedList<ushort, PropertyInfo> fields = new SortedList<ushort, PropertyInfo>();
            foreach (PropertyInfo property in collection)
            {
                object[] customAttributes = property.GetCustomAttributes(false);
                object field = Array.Find<object>(customAttributes, new Predicate<object>(IsStructField));
                if (field != null)
                {
                    // When two properties share an Order, the one later in the list replaces the
                    // earlier, so a base-class property wins over the derived type's.
                    fields.Remove(((StructField) field).Order);
                    fields.Add(((StructField) field).Order, property);
                }
            }
            return fields.Values;
        }

        private static bool IsStructField(object o)
        {
            return (o is StructField);
        }

        /// <summary>
        /// Unboxes a boxed enum directly to its underlying type, which the runtime allows; for
        /// example, an enum value 3 backed by ushort returns a boxed ushort 3.
        /// </summary>
        private static object GetValue(Type enumType, object enumVal)
        {
            Type underlyingType = Enum.GetUnderlyingType(enumType);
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
            return null;
        }

        /// <summary>
        /// Copies length bytes from startIndex and puts them into machine order. On a little-endian
        /// machine, 00 00 01 02 read as BigEndian becomes 02 01 00 00, which ToInt32 turns into
        /// 258. Determine never swaps.
        /// </summary>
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

        /// <summary>
        /// Swaps inArray in place when byteOrder differs from the machine's order; with Determine
        /// neither condition holds and the bytes are left as they are.
        /// </summary>
        public static byte[] ReverseBytes(byte[] inArray, ByteOrder byteOrder)
        {
            if (((byteOrder == ByteOrder.BigEndian) && BitConverter.IsLittleEndian) || ((byteOrder == ByteOrder.LittleEndian) && !BitConverter.IsLittleEndian))
            {
                ReverseBytes(inArray);
            }
            return inArray;
        }

        /// <summary>
        /// Reverses the whole array in place and returns the same instance; arrays of length 0 or 1
        /// are unchanged.
        /// </summary>
        public static byte[] ReverseBytes(byte[] inArray)
        {
            byte temp;
            int index = inArray.Length - 1;
            for (int i = 0; i < (inArray.Length / 2); i++)
            {
                temp = inArray[i];
                inArray[i] = inArray[index];
                inArray[index] = temp;
                index--;
            }
            return inArray;
        }

        /// <summary>
        /// Equal means same length and same bytes at every index; two empty arrays compare equal,
        /// and a null argument throws when its Length is read.
        /// </summary>
        public static bool Compare(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Puts networkID in the first octet and garlevikID in the other three. For example, 10 and
        /// 0x000102 give 10.0.1.2. Bits of garlevikID above the low 24 are ORed into the first
        /// octet.
        /// </summary>
        public static IPAddress GetIPAddress(byte networkID, int garlevikID)
        {
            int hostAddress = (networkID << 0x18) | garlevikID;
            long address = IPAddress.HostToNetworkOrder(hostAddress);
            // The int from HostToNetworkOrder can be negative, and widening to long sign-extends
            // it. Masking to 32 bits keeps the value in the range the IPAddress constructor
            // accepts.
            address = address & 0xffffffffL;
            return new IPAddress(address);
        }

        public static int AddRoute(string ip1, string mask, string ip2, bool persistent)
        {
            return RouteCommand(true, persistent, ip1, mask, ip2);
        }

        public static int DeleteRoute(string ip1, string mask, bool persistent)
        {
            return RouteCommand(false, persistent, ip1, mask, string.Empty);
        }

        /// <summary>
        /// Removes spaces, then validates each address as a dotted quad. It returns -1 without
        /// starting a process if a check fails, and otherwise returns the exit code of the route
        /// command. An empty ip2 is allowed and skips its check.
        /// </summary>
        private static int RouteCommand(bool add, bool persistent, string ip1, string mask, string ip2)
        {
            string output = string.Empty;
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
            output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// Runs "route print" and returns everything it wrote to standard output as ASCII text.
        /// </summary>
        public static string RoutePrint()
        {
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
            string[] parts = ip.Split(separator, StringSplitOptions.None);
            byte net = Convert.ToByte(parts[0]);
            net = (byte) (net + 1);
            parts[0] = net.ToString();
            return string.Join(separator[0], parts);
        }

        /// <summary>
        /// Returns val unchanged if it is null, empty or parses as an int; otherwise it drops only
        /// the last character, so "12a" becomes "12" but "1a2" becomes "1a".
        /// </summary>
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
            bool valid = false;
            if (str != null)
            {
                string octet = "(0|[1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])";
                string pattern = "^" + octet + @"\." + octet + @"\." + octet + @"\." + octet + "$";
                Regex regex = new Regex(pattern);
                valid = regex.IsMatch(str);
            }
            return valid;
        }

        public static bool ValidPartialIP(string str, int numOfBunches)
        {
            bool valid = false;
            if (str != null)
            {
                string octet = "(0|[1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])";
                string[] patterns = new string[7];
                patterns[0] = "^" + octet + @"\." + octet + @"\." + octet + @"\." + octet + "$";
                patterns[1] = "^" + octet + @"\." + octet + @"\." + octet + @"\.$";
                patterns[2] = "^" + octet + @"\." + octet + @"\." + octet + "$";
                patterns[3] = "^" + octet + @"\." + octet + @"\.$";
                patterns[4] = "^" + octet + @"\." + octet + "$";
                patterns[5] = "^" + octet + @"\.$";
                patterns[6] = "^" + octet + "$";
                // Starts at pattern 2*(4 - numOfBunches), so only forms with at most numOfBunches
                // octets are tried. For 2, "10.1", "10." and "10" pass but "10.1.2" does not.
                // numOfBunches is expected from 1 to 4, and 0 or below matches nothing.
                for (int i = 2 * (4 - numOfBunches); !valid && (i < patterns.Length); i++)
                {
                    Regex regex = new Regex(patterns[i]);
                    valid = regex.IsMatch(str);
                }
            }
            return valid;
        }

        /// <summary>
        /// Keeps val if it converts to an int from 1 to 16776415, otherwise drops its last
        /// character; null or empty input is returned as is.
        /// </summary>
        public static string ValidID(string val)
        {
            string s = val;
            if (!string.IsNullOrEmpty(s))
            {
                int id = 0;
                try
                {
                    id = Convert.ToInt32(s);
                    if ((id < 1) || (id > 16776415))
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

        /// <summary>
        /// Keeps val if it is a byte from 1 to 126, otherwise drops its last character, so "127"
        /// becomes "12" and "abc" becomes "ab".
        /// </summary>
        public static string ValidNetID(string val)
        {
            string s = val;
            if (!string.IsNullOrEmpty(s))
            {
                byte netID = 0;
                try
                {
                    netID = Convert.ToByte(s);
                    if ((netID < 1) || (netID > 0x7e))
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

        /// <summary>
        /// Keeps val if it is a byte from 225 to 239, otherwise drops its last character, so "240"
        /// becomes "24".
        /// </summary>
        public static string ValidGrpNetID(string val)
        {
            string s = val;
            if (!string.IsNullOrEmpty(s))
            {
                byte grpNetID = 0;
                try
                {
                    grpNetID = Convert.ToByte(s);
                    if ((grpNetID < 0xe1) || (grpNetID > 0xef))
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
                byte grpNetID = 0;
                try
                {
                    grpNetID = Convert.ToByte(s);
                    // Accepts the prefixes on the way to 225 through 239 ("2", "22", "23", then
                    // 225 to 239), so "224" is cut to "22". Values that are not bytes never reach
                    // the regex and are cut in the catch.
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
            int number = 0;
            string[] separator = new string[] { "." };
            string[] parts = ip.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                int part = Convert.ToInt32(parts[i]);
                number += part << (8 * (3 - i));
            }
            return number;
        }

        /// <summary>
        /// Sums big-endian 16-bit words from start, folds carries back into the low 16 bits, and
        /// returns the complement. For words 0x4500 and 0x0030 the sum 0x4530 gives 0xBACF. length
        /// should be even, since each step reads header[i + 1].
        /// </summary>
        public static ushort CalculateHeaderIpChecksum(byte[] header, int start, int length)
        {
            ushort word;
            long sum = 0L;
            for (int i = start; i < (length + start); i += 2)
            {
                word = (ushort) (((header[i] << 8) & 0xff00) + (header[i + 1] & 0xff));
                sum += word;
            }
            while ((sum >> 0x10) > 0L)
            {
                sum = (sum & 0xffffL) + (sum >> 0x10);
            }
            sum = ~sum;
            return (ushort) sum;
        }
    }

    /// <summary>
    /// Determine matches neither swap condition in ExtractBytes or ReverseBytes, so it leaves bytes
    /// in machine order.
    /// </summary>
    public enum ByteOrder
    {
        Determine,
        LittleEndian,
        BigEndian
    }
}
