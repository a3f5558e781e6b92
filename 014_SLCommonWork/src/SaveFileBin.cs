/*
 * Saves and loads the carried item as XML text scrambled with DumbCrypt, in a binary file. The
 * stored bytes begin with the seed used, which is the tick count at save time. The save folder is
 * created before each write.
 */
using EvveVex;
using System.IO;

namespace SLCommonWork
    {
    public class SaveFileBin : SaveFile
        {
        public SaveFileBin(string filename) : base(filename) { }
        protected override void LoadOverride()
            {
            Carry = LoadItem(FileName);
            }
        protected override void SaveOverride()
            {
            CreateSaveFolder();
            SaveItem(Carry, FileName);
            }
        public static ItemCarry LoadItem(string filename)
            {
            return ItemToXml.Parse(DumbCrypt.Decrypt(File.ReadAllBytes(filename)));
            }
        public static void SaveItem(IItem item, string filename)
            {
            File.WriteAllBytes(filename, DumbCrypt.Encrypt(ItemToXml.ToXmlString(item)));
            }
        }
    }
