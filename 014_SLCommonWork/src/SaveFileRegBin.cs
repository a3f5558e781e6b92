/*
 * Registry variant that stores the item's XML, scrambled with DumbCrypt, as raw bytes in the
 * binary value SaveData. The value sits under the key path passed in as the file name, and its
 * first four bytes hold the seed.
 */
using EvveVex;

namespace SLCommonWork
    {
    public class SaveFileRegBin : SaveFile
        {
        public SaveFileRegBin(string filename) : base(filename) { }
        protected override void LoadOverride()
            {
            Carry = LoadItem(FileName, "SaveData");
            }
        protected override void SaveOverride()
            {
            SaveItem(Carry, FileName, "SaveData");
            }
        public static ItemCarry LoadItem(string keypath, string valuename)
            {
            return ItemToXml.Parse(DumbCrypt.Decrypt(SLRegService.GetBytes(keypath, valuename)));
            }
        public static void SaveItem(IItem item, string keypath, string valuename)
            {
            SLRegService.SetBytes(keypath, valuename, DumbCrypt.Encrypt(ItemToXml.ToXmlString(item)));
            }
        }
    }
