// Stand-in for the maker's registration check, compiled into the program. The real key check is
// not known, so this one accepts no name and key: IsRegistered is always false. It keeps the name
// and key in the settings and makes keys in a plain format that it never accepts.
using System;
using System.Text;

namespace YLLibs
{
    public class Registration
    {
        static Random SharedRandom = new Random();
        RegSettings Settings;

        public Registration(RegSettings settings)
        {
            Settings = settings;
        }

        public bool IsRegistered
        {
            get { return false; }
        }

        public string RegName
        {
            get { return Settings["RegName", ""]; }
            set { Settings["RegName"] = value; }
        }

        public string RegKey
        {
            get { return Settings["RegKey", ""]; }
            set { Settings["RegKey"] = value; }
        }

        /// <summary>
        /// A random key of five groups of five letters and digits, split by dashes when grouped;
        /// a seed below zero takes a random seed.
        /// </summary>
        public string GetRandomSerialNumber(bool grouped, int seed)
        {
            Random random = seed < 0 ? SharedRandom : new Random(seed);
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            StringBuilder key = new StringBuilder();
            for (int i = 0; i < 25; i++)
            {
                if (grouped && i > 0 && i % 5 == 0) key.Append('-');
                key.Append(chars[random.Next(chars.Length)]);
            }
            return key.ToString();
        }
    }
}
