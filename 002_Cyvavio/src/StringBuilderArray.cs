using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Passes an array of string buffers to a native call as char pointers and copies the strings back
/// into the builders, since the runtime does not marshal StringBuilder arrays itself.
/// </summary>
public static class StringBuilderArray
{
    public static uint Call(StringBuilder[] builders, uint stringSize, Func<IntPtr[], uint> nativeCall)
    {
        IntPtr[] buffers = new IntPtr[builders.Length];
        try
        {
            for (int i = 0; i < buffers.Length; i++)
            {
                buffers[i] = Marshal.AllocHGlobal((int)stringSize + 1);
                Marshal.WriteByte(buffers[i], 0);
            }
            uint result = nativeCall(buffers);
            for (int i = 0; i < buffers.Length; i++)
            {
                builders[i].Clear().Append(Marshal.PtrToStringUTF8(buffers[i]));
            }
            return result;
        }
        finally
        {
            foreach (IntPtr buffer in buffers)
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
