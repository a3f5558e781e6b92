/*
 * Reads and sets the Background of a fixed set of control types through reflection. Each
 * registered type remembers the first background it sees, so a null colour restores that default.
 * Lookup matches the object's exact runtime type against ListObjs. clCustomButton is handled
 * separately: its default is never captured, and a null colour resets its BottomLayer instead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using System.Reflection;
using MivaRia;

namespace FDMixer {
    partial class MainWindow {
        class clObjectsColors {
            class stObjectColorAccess {
                public System.Type ObjType;
                public System.Windows.Media.Brush DefaultColor;
                public bool DefaultColorExtracted;
                public MethodInfo mi_Set, mi_Get;
                /// <summary>
                /// GetProperty returns null when the type has no public Background, and the next
                /// line then throws. Every registered type must therefore expose one.
                /// </summary>
                public stObjectColorAccess(System.Type t) {
                    ObjType = t;
                    PropertyInfo BgndProp = t.GetProperty("Background");
                    mi_Get = BgndProp.GetGetMethod();
                    mi_Set = BgndProp.GetSetMethod();
                }
            }
            /// <summary>
            /// The match is on the exact type, so a subclass of a registered type gets null and
            /// both SetColor and GetColor ignore it.
            /// </summary>
            stObjectColorAccess GetOCA(Object Obj) {
                System.Type t = Obj.GetType();
                foreach (stObjectColorAccess oca in ListObjs) {
                    if (oca.ObjType == t)
                        return oca;
                }
                return null;
            }

            List<stObjectColorAccess> ListObjs = new List<stObjectColorAccess>(new stObjectColorAccess[]{
            new stObjectColorAccess(typeof(Button)),
            new stObjectColorAccess(typeof(ucCustomButton.clCustomButton)),
            new stObjectColorAccess(typeof(CustomGrid.stRow)),
            new stObjectColorAccess(typeof(TreeViewItem))
            });

            public void SetColor(Object Obj, System.Windows.Media.Brush NewColor) {
                if (Obj == null) return;
                stObjectColorAccess oca = GetOCA(Obj);
                if (oca == null) return;
                
                // The default is captured once per type, from the first object passed in, not per
                // object. If that first object already carried a custom colour, that colour
                // becomes the restore value for every object of the type.
                if(!(Obj is ucCustomButton.clCustomButton) && !oca.DefaultColorExtracted) {
                    //попытка извлечь цвет
                    oca.DefaultColor = oca.mi_Get.Invoke(Obj, null) as Brush;
                    oca.DefaultColorExtracted = true;
                }

                // A null colour means "restore the default" rather than "clear the background".
                if (NewColor == null)
                {
                    if (Obj is ucCustomButton.clCustomButton)
                    {
                        ((MivaRia.ucCustomButton.clCustomButton)Obj).BottomLayer = MivaRia.ucCustomButton.LayerType.BgndNormal;
                        return;
                    }
                    oca.mi_Set.Invoke(Obj, new object[] { oca.DefaultColor });
                } else {
                    oca.mi_Set.Invoke(Obj, new object[] { NewColor });
                }
            }
            public System.Windows.Media.Brush GetColor(Object Obj) {
                if (Obj == null) return null;
                stObjectColorAccess oca = GetOCA(Obj);
                if (oca == null) return null;

                // Returns null for null objects, for unregistered types, and when the property
                // value is not a Brush.
                return oca.mi_Get.Invoke(Obj, null) as Brush;
            }
        }
    }
}
