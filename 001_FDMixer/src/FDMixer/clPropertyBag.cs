using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace FDMixer
{
    [ComVisible(true)]
    public class clPropertyBag : IPropertyBag
    {
        /// <summary>
        /// To keep reference of video device
        /// </summary>
        public stVideoDevice vd;

        /// <summary>
        /// Implements IPropertyBag's Read function, reads the value from the device's live parameters
        /// </summary>
        /// <param name="propName">Name of the property to read</param>
        /// <param name="ptrVar">Holds value of property after the call</param>
        /// <param name="errorLog">Error log object, not used in this case</param>
        [ComVisible(true)]
        public void Read([In] string propName, out Object ptrVar, int errorLog)
        {
            ptrVar = null;

            int id;

            // The first parameter whose name matches wins; later entries with the same name are
            // never read.
            foreach (stLiveParam ca in vd.LiveParams)
            {
                if (ca.ParamName == propName)
                {
                    // A stored null leaves ptrVar null; an unknown name fails with E_INVALIDARG.
                    if (ca.ParamVal == null)
                        return;
                    // Values that parse as an invariant-culture integer go back as an int, so "15"
                    // returns 15 and "1.5" returns the string "1.5".
                    if (int.TryParse(ca.ParamVal.ToString(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out id))
                        ptrVar = id;
                    else
                        ptrVar = ca.ParamVal.ToString();
                    Console.WriteLine("Load " + propName + " = " + ptrVar.ToString());
                    return;
                }
            }

            throw new COMException("Property not found: " + propName, unchecked((int)0x80070057));
        }

        /// <summary>
        /// Stores the property value in the device's live parameters
        /// </summary>
        /// <param name="propName">Name of the property to write</param>
        /// <param name="ptrVar">Value of the property</param>
        [ComVisible(true)]
        public void Write([In] string propName, [In] ref Object ptrVar)
        {
            stLiveParam ca;
            ca = new stLiveParam();
            ca.ParamName = propName;
            // The value is stored as its string form, so Read can only return an int or a string,
            // whatever type was written.
            if (ptrVar == null)
                ca.ParamVal = null;
            else
                ca.ParamVal = ptrVar.ToString();
            // Each write appends a new entry and never replaces one, so a repeated name keeps its
            // first value for Read.
            vd.LiveParams.Add(ca);
            if (ptrVar != null)
                Console.WriteLine(propName + " = (" + ptrVar.GetType().Name + ") " + ptrVar.ToString());
            else
                Console.WriteLine(propName + " = null");
        }
    }
}
