/*
 * Saves and loads the carried item as plain XML through SLRegService. The XML goes in the registry
 * string value SaveData, under the key path that is passed in as the file name.
 */
using System.Text;
using EvveVex;

namespace SLCommonWork
    {
    public class SaveFileReg : SaveFile
        {
        public SaveFileReg(string filename) : base(filename) { }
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
            return ItemToXml.Parse(SLRegService.GetString(keypath, valuename));
            }
        public static void SaveItem(IItem item, string keypath, string valuename)
            {
            SLRegService.SetString(keypath, valuename, ItemToXml.ToXmlString(item));
            }
        }
    }
