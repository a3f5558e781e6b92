/*
 * Holds process-wide application facts in static fields, which the static constructor fills once:
 * start time, user and machine names, data folders, command-line arguments and the entry
 * assembly's company, product, title and version. MakeTitle combines company, product, an optional
 * variant and an optional subject into backslash-joined names and the default window title, and
 * SetVariant and SetSubject rerun it. StartOne or StartMany creates the single- or multi-instance
 * helper and routes its messages to OneManyMessage. FinishOneMany closes whichever helper exists.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;

namespace EvveVex
{
    public static class AppInfo
    {
        public static DateTimeOffset StartTime;
        public static string UserName;
        public static string UserDomainName;
        public static string MachineName;
        public static string CommonDataFolder;
        public static string UserDataFolder;

        /// <summary>
        /// Computed on each read, so it follows the current variant; with Variant "2" the path ends
        /// in Company\Product\2.
        /// </summary>
        public static string AppCommonDataFolder { get { return CommonDataFolder + "\\" + CompanyProductVariant; } }
        public static string AppUserDataFolder { get { return UserDataFolder + "\\" + CompanyProductVariant; } }

        public static List<RegAssemblyInfo> Assemblies;
        public static RegAssemblyInfo MainAssembly;

        public static bool VariantSpecified;
        static string[] Args;

        public static string Company;
        public static string Product;
        public static string Variant;
        public static string Subject;
        public static string CompanyProduct;
        public static string ProductVariant;
        public static string CompanyProductVariant;
        public static string ShortTitle;
        public static string DefaultTitle;
        public static Action<string> OneManyMessage;

        /// <summary>
        /// Order matters here: MakeTitle reads MainAssembly's Title, Name and ShortVersion, and it
        /// copies CompanyProduct, so both must be set before SetVariant runs.
        /// </summary>
        static AppInfo()
        {
            StartTime = DateTimeOffset.Now;
            UserName = Environment.UserName;
            UserDomainName = Environment.UserDomainName;
            MachineName = Environment.MachineName;
            CommonDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            UserDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Assemblies = new List<RegAssemblyInfo>();
            Args = Environment.GetCommandLineArgs();
            MainAssembly = new RegAssemblyInfo(System.Reflection.Assembly.GetEntryAssembly());
            // The entry assembly goes first. RegAssembly then appends the assembly that holds
            // AppInfo without checking whether it is the same one.
            Assemblies.Insert(0,MainAssembly);
            Company = MainAssembly.Company;
            Product = MainAssembly.Product;
            CompanyProduct = Company + "\\" + Product;
            ShortTitle = MainAssembly.Name + " " + MainAssembly.ShortVersion;
            SetVariant(null);
            RegAssembly(typeof(AppInfo));
        }

        public static void SetVariant(string variant)
        {
            Variant = variant;
            MakeTitle();
        }

        public static void SetSubject(string subject)
        {
            Subject = subject;
            MakeTitle();
        }

        /// <summary>
        /// Derived names are rebuilt from Product and CompanyProduct each time, so repeated calls
        /// do not stack variant suffixes. With Product "P" and Variant "2", ProductVariant becomes
        /// "P\2" and the title gets the prefix "#2: ". A subject adds "S -- " before the assembly
        /// title, and the assembly name is used when there is no title attribute.
        /// </summary>
        private static void MakeTitle()
        {
            ProductVariant = Product;
            CompanyProductVariant = CompanyProduct;
            DefaultTitle = SM.New + (Subject != null ? Subject + " -- " : "") + (MainAssembly.Title ?? MainAssembly.Name) + " " + MainAssembly.ShortVersion;
            if (Variant != null)
            {
                ProductVariant += "\\" + Variant;
                CompanyProductVariant += "\\" + Variant;
                DefaultTitle = string.Format("#{0}: {1}", Variant, DefaultTitle);
            }
        }
        
        public static void RegAssembly(Type type)
        {
            Assemblies.Add(new RegAssemblyInfo(System.Reflection.Assembly.GetAssembly(type)));
        }

        /// <summary>
        /// The variant is replaced by the one from the OnlyMany instance, and its VariantSpecified
        /// flag is copied so that CmdArg can shift argument indexes.
        /// </summary>
        public static void StartMany(bool exit, bool supportrestart = false)
        {
            new Common.OnlyMany(CompanyProduct, exit, supportrestart);
            VariantSpecified = Common.OnlyMany.Instance.VariantSpecified;
            Common.OnlyMany.Instance.MailServer.Message += OnMessage;
            SetVariant(Common.OnlyMany.Instance.Variant);
        }

        public static void StartOne(bool exit, bool supportrestart = false)
        {
            new Common.OnlyOne(CompanyProduct, exit, supportrestart);
            Common.OnlyOne.Instance.Message += OnMessage;
        }

        /// <summary>
        /// Forwards only when a handler is set; a message that arrives with none is dropped.
        /// </summary>
        static void OnMessage(string message)
        {
            if (OneManyMessage != null)
                OneManyMessage(message);
        }

        public static void FinishOneMany()
        {
            if (Common.OnlyOne.Instance != null)
                Common.OnlyOne.Instance.Close();
            if (Common.OnlyMany.Instance != null)
                Common.OnlyMany.Instance.Close();
        }

        /// <summary>
        /// Index 0 is the program path from GetCommandLineArgs. When a variant was specified,
        /// indexes above 0 move up by one, so CmdArg(1) returns Args[2]; an index past the end
        /// gives an empty string.
        /// </summary>
        public static string CmdArg(int number)
        {
            if (number > 0 && VariantSpecified)
                number++;
            return number < Args.Length ? Args[number] : "";
        }
    }
}
