/*
 * Maps numeric key-type codes to display labels through a static dictionary that the first lookup
 * fills. Codes 1 to 5 have labels and any other code yields string.Empty.
 */
using System.Collections.Generic;

namespace BririFen.Helpers
{
    public class DisplayText
    {
        public static Dictionary<int, string> KeyType = new Dictionary<int, string>();
        static void KeyTypes()
        {
            KeyType.Add(1, "Activation Key");
            KeyType.Add(2, "Serial Number");
            KeyType.Add(3, "License File");
            KeyType.Add(4, "Initialize License");
            KeyType.Add(5, "Key");
        }

        public static string GetKeyType(int key)
        {
            string keyType = string.Empty;
            if (KeyType.Keys.Count == 0) KeyTypes();

            // Linear scan over the table; GetKeyType(3) gives "License File" and GetKeyType(9)
            // keeps the initial empty value.
            foreach (KeyValuePair<int, string> s in KeyType)
            {
                if (s.Key == key)
                {
                    keyType = s.Value;
                }
            }
            return keyType;
        }
    }

}
