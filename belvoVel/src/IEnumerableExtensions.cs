/*
 * Maps each row of a DbDataReader to a new object by setting the public property named like each
 * column, then returns those objects as a new list of T. The source list supplies only its element
 * type; its items are ignored, and the reader is read to the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace belvoVel
{
    public class Reflection
    {
        public void FillObjectWithProperty(ref object objectTo, string propertyName, object propertyValue)
        {
            Type type = objectTo.GetType();
            // GetProperty returns null when no public property has this name, so a column without
            // a matching property throws here.
            type.GetProperty(propertyName).SetValue(objectTo, propertyValue);

        }
    }
    public static class IEnumerableExtensions
    {
        public static IEnumerable<T> FromDataReader<T>(this IEnumerable<T> list, DbDataReader dr)
        {
            Reflection util = new Reflection();
            var objList = new List<object>();

            while (dr.Read())
            {
                // The element type is the first generic argument of the list's runtime type, e.g.
                // List<Customer> gives Customer, which needs a public parameterless constructor.
                object obj = Activator.CreateInstance(list.GetType().GetGenericArguments()[0]);

                var dtColumns = dr.GetSchemaTable().Rows;
                foreach (DataRow dc in dtColumns)
                {
                    // ItemArray[0] is the schema's column name; each column needs a writable
                    // property of that exact name and compatible type. A NULL gives the
                    // property null, or its type's default.
                    object value = dr[dc.ItemArray[0].ToString()];
                    util.FillObjectWithProperty(ref obj, dc.ItemArray[0].ToString(), Convert.IsDBNull(value) ? null : value);
                }
                objList.Add(obj);
            }
            List<T> resultList = new List<T>();
            foreach (object item in objList)
            {
                // Convert.ChangeType hands back the object itself when it already is a T.
                resultList.Add((T)Convert.ChangeType(item, typeof(T)));
            }
            return resultList;
        }
    }
}
