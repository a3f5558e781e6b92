using System;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Text;

namespace EvveVex
{
    public class RegAssemblyInfo
    {
        public Assembly RegAssembly;
        public string Name;
        public string Title;
        public string Description;
        public string Company;
        public string Product;
        public string Copyright;
        public string Trademark;
        public string FileVersion;
        public string ShortVersion;
        public string Location;
        public DateTime Created;
        public DateTime Modified;
        public long FileSize;
        public int TypesCount;

        public TransString TransTitle;
        public TransString TransDescription;

        public string Errors;

        public RegAssemblyInfo(Assembly assembly)
        {
            var errors = new StringBuilder();
            RegAssembly = assembly;
            Name = assembly.GetName().Name;
            Location = assembly.Location;
            var attrs = assembly.GetCustomAttributes(false);
            foreach (var attr in attrs)
            {
                if (attr.DoIf<AssemblyTitleAttribute>(t => Title = t.Title))
                    continue;
                if (attr.DoIf<AssemblyDescriptionAttribute>(t => Description = t.Description))
                    continue;
                if (attr.DoIf<AssemblyCompanyAttribute>(t => Company = t.Company))
                    continue;
                if (attr.DoIf<AssemblyProductAttribute>(t => Product = t.Product))
                    continue;
                if (attr.DoIf<AssemblyCopyrightAttribute>(t => Copyright = t.Copyright))
                    continue;
                if (attr.DoIf<AssemblyTrademarkAttribute>(t => Trademark = t.Trademark))
                    continue;
                if (attr.DoIf<AssemblyFileVersionAttribute>(t => FileVersion = t.Version))
                    continue;
            }

            // translatable strings
            try
            {
                TransTitle = TransString.Translatable(Name + ".Title", Title);
                TransTitle.StaticFieldNotify(Name, "AssemblyInfo", "Title");
                TransDescription = TransString.Translatable(Name + ".Description", Description);
                TransDescription.StaticFieldNotify(Name, "AssemblyInfo", "Description");
                ShortVersion = FileVersion.Substring(0, FileVersion.LastIndexOf('.'));
            }
            catch (Exception ex)
            {
                errors.AppendLine(ex.Message);
            }

            // get.Fileinfo
            var info = new FileInfo(assembly.Location);
            Created = info.CreationTime;
            Modified = info.LastWriteTime;
            FileSize = info.Length;
            TypesCount = GetTypes(RegAssembly).Length;

            // automatic translation, static languages
            var ts = typeof(IStaticFieldNotify);
            foreach (var y in GetTypes(assembly))
            {
                if (!y.ContainsGenericParameters)
                    foreach (var z in GetFields(y))
                        try
                        {
                            if (ts.IsAssignableFrom(z.FieldType))
                            {
                                var sfn = (IStaticFieldNotify)z.GetValue(null);
                                if (sfn != null)
                                    sfn.StaticFieldNotify(Name, y.FullName, z.Name);
                            }
                        }
                        catch (Exception ex)
                        {
                            errors.AppendLine(ex.Message);
                        }
            }

            Errors = errors.ToString();
        }

        /// <summary>
        /// The static fields of the type; none where a field's type can't load (Mono has no WPF).
        /// </summary>
        static FieldInfo[] GetFields(Type type)
        {
            try
            {
                return type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.NonPublic);
            }
            catch (TypeLoadException)
            {
                return new FieldInfo[0];
            }
        }

        /// <summary>
        /// The types that load: where some can't (Mono has no WPF), the others are still scanned.
        /// </summary>
        static Type[] GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return Array.FindAll(ex.Types, t => t != null);
            }
        }
    }
}
