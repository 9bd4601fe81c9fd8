using System;
using System.Reflection;

namespace BradaVio
{
    public static class Mapper
    {  //copy to object with same exact name
        /// <summary>
        /// Copies each public property of T that has a same-named property on the source's runtime
        /// type, except the three names skipped below. An exception stops the copy partway and is
        /// passed on to the caller.
        /// </summary>
        public static T Map<T, TU>(this T target, TU source)
        {
            try
            {
                foreach (PropertyInfo prop in typeof(T).GetProperties())
                {
                    if(prop.Name == "SummaryDescription" || prop.Name == "ParentEntryId" || prop.Name == "Hours") continue;
                    
                    PropertyInfo sourceProperty = source.GetType().GetProperty(prop.Name);
                    if (sourceProperty != null)
                    {
                        object value = sourceProperty.GetValue(source, null);
                        target.GetType().GetProperty(prop.Name).SetValue(target, value, null);
                    }
                }
                return target;
            }
            catch (Exception eMap)
            {
                Console.WriteLine(eMap.Message);
                throw;
            }
        }
    }


}
