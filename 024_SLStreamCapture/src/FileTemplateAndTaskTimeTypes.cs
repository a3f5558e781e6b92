/*
 * Declares the enums for file template type and task time type.
 */
using System;
using System.Xml.Serialization;

using Microsoft.Win32;

using SLGraphClient;



namespace SLStreamCapture
{
    public enum FileTemplateType
    {
        Simple,
        DateTime
    }

    public enum TaskTimeType
    {
        Normal,
        EveryDay,
        Weekly,
        Daily,
        /// <summary>
        /// OneTime is an alias with the same underlying value, 0, as Normal, so the two compare
        /// equal.
        /// </summary>
        OneTime = Normal
    }
}
