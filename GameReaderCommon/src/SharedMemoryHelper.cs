/*
 * Walks the public instance fields of an object by reflection. It gives each MarshalAs-sized array
 * and each nested struct a new instance. It then recurses into those new values, so arrays of
 * structs and structs inside structs are allocated all the way down. Because the object is handled
 * boxed, a struct's fields are written into the box the caller holds, and the caller unboxes it
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace GameReaderCommon
{
    public class SharedMemoryHelper
    {
        public static void FillSharedMemory(ref object res)
        {
            // Gives an attached debugger a stop point once recursion through nested types goes
            // deeper than 400 stack frames.
            if (new StackTrace().FrameCount > 400)
                Debugger.Break();
            FieldInfo[] fields = res.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (FieldInfo field in fields)
            {
                // Reference-type fields that are not arrays, primitives and enums are all left
                // untouched.
                if (field.FieldType.IsArray)
                {
                    MarshalAsAttribute attr = field.GetCustomAttributes(typeof(MarshalAsAttribute), true).FirstOrDefault() as MarshalAsAttribute;
                    // An array without MarshalAs is skipped. SizeConst sets the length, so
                    // SizeConst 8 yields 8 elements, each built and filled.
                    if (attr != null)
                    {
                        // allocate the array
                        field.SetValue(res, Array.CreateInstance(field.FieldType.GetElementType(), attr.SizeConst));
                        for (int i = 0; i < attr.SizeConst; i++)
                        {
                            // allocate the structure for every array element
                            object arrayElement = Activator.CreateInstance(field.FieldType.GetElementType());

                            FillSharedMemory(ref arrayElement);
                            (field.GetValue(res) as Array).SetValue(arrayElement, i);
                        }
                    }
                }
                else if (field.FieldType.IsValueType && (!field.FieldType.IsPrimitive && !field.FieldType.IsEnum))
                {
                    // For a Nullable field, the underlying struct is created and filled instead,
                    // so the field ends up holding a value rather than null.
                    object mstruct = Activator.CreateInstance(Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType);
                    // Fills the boxed struct before SetValue stores it, so the stored copy already
                    // has its nested fields allocated.
                    FillSharedMemory(ref mstruct);
                    field.SetValue(res, mstruct);
                }
            }
        }
    }
}
