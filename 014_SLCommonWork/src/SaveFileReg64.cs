/*
 * Registry variant that scrambles the item's XML with DumbCrypt and Base64-encodes it. The result
 * is stored as the string value SaveData under the key path passed in as the file name.
 */
using EvveVex;

namespace SLCommonWork
    {
    public class SaveFileReg64 : SaveFile
        {
        public SaveFileReg64(string filename) : base(filename) { }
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
            return ItemToXml.Parse(DumbCrypt.Decrypt64(SLRegService.GetString(keypath, valuename)));
            }
        public static void SaveItem(IItem item, string keypath, string valuename)
            {
            SLRegService.SetString(keypath, valuename, DumbCrypt.Encrypt64(ItemToXml.ToXmlString(item)));
            }
        }
    }
