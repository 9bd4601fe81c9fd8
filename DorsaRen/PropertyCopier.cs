/*
 * Copies values from one object to another by reflection, using the runtime types of both
 * arguments.
 */
using System.Reflection;

namespace DorsaRen
{
    public static class PropertyCopier<TParent, TChild>
    where TParent : class
    where TChild : class
    {
        public static void Copy(TParent parent, TChild child)
        {
            var parentProperties = parent.GetType().GetProperties();
            var childProperties = child.GetType().GetProperties();

            foreach (var parentProperty in parentProperties)
            {
                foreach (var childProperty in childProperties)
                {
                    // A property is copied only when its name and its type both match exactly, so
                    // an int does not copy into an int?.
                    if (parentProperty.Name == childProperty.Name && parentProperty.PropertyType == childProperty.PropertyType)
                    {
                        childProperty.SetValue(child, parentProperty.GetValue(parent));
                        // Stops at the first matching child property, so each parent property is
                        // written at most once.
                        break;
                    }
                }
            }
        }
    }
}
