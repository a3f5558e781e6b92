/*
 * AppWork holds the application-wide startup and shutdown state: registered items and modules, the
 * save file, and action lists run after saves and on finish. Start hooks the WPF session-end and
 * exit events and initializes enabled items, which is how AppModules enter Modules. It then loads
 * the save file, calls ModuleInit on each module and adds the module to the save partition named
 * by its assembly. Finish runs once, invokes Finishing, saves and calls ModuleFinish in reverse
 * module order.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace EvveVex
{
    public static class AppWork
    {
        public static DateTimeOffset StartTime;
        public static TimeSpan StartDuration;
        public static string SaveFolder;
        public static SaveFile SaveData;
        public static List<AppItem> Items = new List<AppItem>();
        public static List<AppModule> Modules = new List<AppModule>();
        public static ActionList SaveDataSaved = new ActionList();
        public static ActionList Finishing = new ActionList();
        public static TextSource SaveDataSource = new TextSource(() => ItemToXml.ToXmlString(SaveData.Carry), Save, SaveDataSaved);

        public static void Start(string savefolder = null)
        {
            StartTime = AppInfo.StartTime;
            Application.Current.SessionEnding += Current_SessionEnding;
            Application.Current.Exit += Current_Exit;
            SaveFolder = savefolder ?? AppInfo.AppUserDataFolder;
            foreach (var item in Items)
                if (item.UseItem)
                    item.Init();
            // A SaveData set before Start is kept; otherwise SaveData.xml in the save folder is
            // used. Loading comes after item initialization and before modules are added to their
            // partitions.
            if (SaveData == null) SaveData = new SaveFileXml(SaveFolder + "\\SaveData.xml");
            SaveData.Load();
            foreach (var module in Modules)
            {
                module.ModuleInit();
                SaveData.GetPartition(module.Assembly).Add(module);
            }
            // Measured from the application start time, not from the call to this method.
            StartDuration = DateTimeOffset.Now - StartTime;
        }

        public static void StartMany(bool exit, bool supportrestart = false)
        {
            AppInfo.StartMany(exit, supportrestart);
        }

        public static bool IsFinishing, IsFinished;
        public static bool IsSessionEnding;

        public static void Finish()
        {
            // Both SessionEnding and Exit call Finish, so the flag makes the second call return at
            // once.
            if (IsFinishing) return;
            IsFinishing = true;
            Finishing.Invoke();
            AppInfo.FinishOneMany();
            Save();
            // Modules finish in the opposite order of their ModuleInit calls.
            foreach (var module in Modules.Reversed())
                module.ModuleFinish();
            IsFinished = true;
        }

        private static void Current_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            IsSessionEnding = true;
            Finish();
        }

        private static void Current_Exit(object sender, ExitEventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// After Finish completes, Save does nothing; during Finish it writes the file but skips
        /// the SaveDataSaved listeners.
        /// </summary>
        public static void Save()
        {
            if (IsFinished) return;
            SaveData.Save();
            if (IsFinishing) return;
            SaveDataSaved.Invoke();
        }
    }

    /// <summary>
    /// Action lists can be chained: setting Connected appends this list's Invoke to the other list,
    /// so invoking that list also runs these actions.
    /// </summary>
    public class ActionList : List<Action>
    {
        ActionList _Connected;

        public ActionList Connected
        {
            get
            {
                return _Connected;
            }
            set
            {
                if (_Connected == value) return;
                // Passing this list selects Remove(object), whose loop matches delegates by
                // Target; the Invoke delegate added below has this list as its Target.
                if (_Connected != null) _Connected.Remove(this);
                _Connected = value;
                if (_Connected != null) _Connected.Add(Invoke);
            }
        }

        public void Remove(object value)
        {
            if (value.DoIf<Action>(t => base.Remove(t))) return;
            // Iterates backwards so RemoveAt does not skip entries; every action bound to the
            // given target object is removed.
            for (int i = Count - 1; i >= 0; i--)
                if (this[i].Target == value) RemoveAt(i);
        }

        public void Invoke()
        {
            // Adding or removing actions from inside an action makes the foreach throw.
            foreach (var a in this)
                a();
        }
    }
}
