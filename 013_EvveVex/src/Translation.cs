/*
 * Loads translation files into one entry per key and records every place a key is used. File data
 * forms a tree of file, module, group and entry; usage data forms a parallel tree of module, group
 * and entry in the static Usage list. SetTranslation clears the old data, loads each file, then
 * finalizes so every recorded usage gets its text, and fires Changed. When files disagree on a
 * key, each usage takes the text defined closest to it by module, group and name. The three
 * TextSources produce XML for the usages, the loaded files and the untranslated usages, tied to
 * Changed.
 */
namespace EvveVex
{
  using System.Collections.Generic;
  using System.Linq;

  public static class Translation
  {
    public static ActionList Changed = new ActionList();

    public class FileEntry : NodeItem<FileGroup> { [AutoInit] public Item Key, Default, Translation; public TransEntry Entry; }
    public class FileGroup : NodeItemList<FileModule, FileEntry> { }
    public class FileModule : NodeItemList<TransFile, FileGroup> { }
    public class TransFile : ItemList<FileModule> { [AutoInit] public Item Error; 
      public TransFile() { }
      /// <summary>
      /// If loading fails, the message goes into Error; AddFile treats a non-null Error as failure,
      /// but the file stays in Files.
      /// </summary>
      public TransFile(string name) { Str = name; System.Exception x; if (!ItemToXml.LoadItems(this, name, out x)) Error.Str = x.Message; }
    }

    public class UseEntry : NodeItem<UseGroup> { [AutoInit] public Item Key, Default, Translation; public TransEntry Entry; } public class UseGroup : NodeItemList<UseModule, UseEntry> { }
    public class UseModule : ItemList<UseGroup> { }
    public class UseModules : ItemList<UseModule>
    {
      /// <summary>
      /// Caches the last module and group, so repeated lookups in the same place skip FindOrCreate.
      /// LastGroup is reset on a module change because groups belong to a module.
      /// </summary>
      UseModule LastModule; UseGroup LastGroup;

      public UseEntry GetEntry(string module, string group, string name, string def, TransEntry entry)
      {
        if (LastModule == null || LastModule.Str != module) { LastModule = this.FindOrCreate(module); LastGroup = null; }
        if (LastGroup == null || LastGroup.Str != group) { LastGroup = LastModule.FindOrCreate(group); }
        var code = name.GetHashCode();
        // The hash code is compared first as a quick filter. A match needs the same entry, name
        // and default, so a different default creates a separate usage.
        var res = LastGroup.FirstOrDefault(t => t.Entry == entry && t.HashCode == code && t.Str == name && t.Default.Str == def);
        // A new usage copies the entry's current translation; GetUsage corrects it afterwards if
        // the key is translated.
        if (res == null) { res = new UseEntry { Str = name, Entry = entry }; res.Key.Str = entry.Key; res.Default.Str = def; res.Translation.Str = entry.Translation; LastGroup.Add(res); }
        return res;
      }
    }

    public class TransEntry
    {
      public string Key;
      public string Translation;
      public string Default;
      public List<FileEntry> DefinedIn;
      public List<UseEntry> UsedBy;
      public bool Translated;
      public bool Conflict;

      public TransEntry(string key) { Key = key; DefinedIn = new List<FileEntry>(); UsedBy = new List<UseEntry>(); }

      public void ClearTranslation()
      {
        Translation = null;
        DefinedIn.Clear();
        Translated = false;
        Conflict = false;
        foreach (var u in UsedBy) u.Translation.Str = null;
      }

      /// <summary>
      /// The first definition sets Translation, and a later one with different text only sets
      /// Conflict. For example, "Open" followed by "Load" keeps "Open" and sets Conflict. Every
      /// definition is kept in DefinedIn for Translate to choose from.
      /// </summary>
      public void AddTranslation(FileEntry s)
      {
        if (!Translated)
        {
          Translation = s.Translation.Str;
          Translated = true;
          SetDefault(s.Default.Str);
        }
        else if (Translation != s.Translation.Str) Conflict = true;

        SetDefault(s.Default.Str);
        DefinedIn.Add(s);
        s.Entry = this;
      }

      /// <summary>
      /// Keeps the first non-empty default; later defaults are ignored.
      /// </summary>
      public void SetDefault(string def)
      {
        if (def.IsEmpty()) return;
        if (Default.IsEmpty()) Default = def;
      }

      /// <summary>
      /// Usages created before any file is loaded get their text later through FinalizeTranslation.
      /// </summary>
      public UseEntry GetUsage(string module, string group, string name, string def)
      {
        var u = Usage.GetEntry(module, group, name, def, this);
        u.Entry = this;
        u.Key.Str = Key;
        UsedBy.Include(u);
        if (Translated) Translate(u);
        return u;
      }

      /// <summary>
      /// Parent.Parent is the module and Parent the group. Each module match overwrites trans, each
      /// group match trans2, and a name match sets trans3 and stops. The result prefers name, then
      /// group, then module, then the first translation. For example, with M/G1/x "A" and M/G2/y
      /// "B", usage M/G2/z gets "B".
      /// </summary>
      public void Translate(UseEntry u)
      {
        if (!Conflict)
          u.Translation.Str = Translation;
        else
        {
          string trans, trans2, trans3;
          trans = trans2 = trans3 = null;
          foreach (var s in DefinedIn)
          {
            if (s.Parent.Parent.Str == u.Parent.Parent.Str)
            {
              trans = s.Translation.Str;
              if (s.Parent.Str == u.Parent.Str)
              {
                trans2 = trans;
                if (s.Str == u.Str)
                {
                  trans3 = trans2;
                  break;
                }
              }
            }
          }
          u.Translation.Str = trans3 ?? trans2 ?? trans ?? Translation;
        }
      }

      /// <summary>
      /// AddTranslation does not touch usages, so this must run after all files are loaded.
      /// </summary>
      public void FinalizeTranslation() { foreach (var u in UsedBy) Translate(u); }
    }

    public class TransDictionary
    {
      public ItemList<TransFile> Files;
      public Dictionary<string, TransEntry> Dictionary;

      public TransDictionary() { Files = new ItemList<TransFile>(); Dictionary = new Dictionary<string, TransEntry>(1024); }
      public TransEntry GetEntry(string key)
      {
        TransEntry n;
        // Unknown keys get an empty, untranslated entry on demand; lookups always return an entry.
        if (!Dictionary.TryGetValue(key, out n)) { n = new TransEntry(key); Dictionary.Add(key, n); }
        return n;
      }
      /// <summary>
      /// Entries are kept so their usage links survive; only the file data and translations are
      /// reset.
      /// </summary>
      public void ClearTranslation() { Files.Clear(); foreach (var pair in Dictionary.Values) pair.ClearTranslation(); }
      public bool AddFile(string name)
      {
        var file = new TransFile(name);
        Files.Add(file);
        if (file.Error.Str != null) return false;
        // Files are processed in the given order, so the first file defining a key supplies its
        // default translation when files conflict.
        foreach (var module in file) foreach (var group in module) foreach (var entry in group) { GetEntry(entry.Key.Str).AddTranslation(entry); }
        return true;
      }
      public void FinalizeTranslation() { foreach (var pair in Dictionary.Values) pair.FinalizeTranslation(); }
    }

    public static TransDictionary Dictionary = new TransDictionary();
    public static UseModules Usage = new UseModules();

    /// <summary>
    /// A null list only clears the translations; Changed is invoked either way.
    /// </summary>
    public static void SetTranslation(IEnumerable<string> files) { Dictionary.ClearTranslation(); if (files != null) foreach (var file in files) Dictionary.AddFile(file); Dictionary.FinalizeTranslation(); Changed.Invoke(); }

    public static TextSource UsageSource = new TextSource(delegate() { return ItemToXml.ItemsToXmlString(Usage); }, null, Changed);
    public static TextSource FilesSource = new TextSource(delegate() { return ItemToXml.ItemsToXmlString(Dictionary.Files); }, null, Changed);
    public static TextSource UntranslatedSource = new TextSource(delegate() { return UntranslatedString(); }, null, Changed);

    public static string UntranslatedString()
    {
 			var missing = new UseModules();
      // Builds a separate usage tree holding only the usages of keys that no loaded file
      // translates, and copies each key and default into it.
      foreach (var pair in Dictionary.Dictionary) if (!pair.Value.Translated) foreach (var used in pair.Value.UsedBy) { var m = missing.GetEntry(used.Parent.Parent.Str, used.Parent.Str, used.Str, used.Default.Str, pair.Value); m.Key.Str = pair.Key; m.Default.Str = used.Default.Str; };
      return ItemToXml.ItemsToXmlString(missing);
    }
  }
}
