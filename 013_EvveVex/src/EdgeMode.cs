/*
 * Three edge styles as enum values: flat, raised or sunken.
 */
namespace EvveVex {
using System.Windows;
using System.Windows.Media;

public enum EdgeMode { Flat, Raised, Sunken }
}
