/*
 * Exposes three native accessors as public static methods that return raw pointers to the current
 * user profile, the vehicle pool and the player pool. Callers receive each IntPtr unchanged and
 * must interpret it themselves.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class Model
{
    [DllImport("rushhour")]
	private static extern System.IntPtr NativeModelGetCurrentUserProfile();

    [DllImport("rushhour")]
	private static extern System.IntPtr NativeModelGetVehiclePool();

    [DllImport("rushhour")]
	private static extern System.IntPtr NativeModelGetPlayerPool();

    public static System.IntPtr getCurrentUserProfile(){
        return NativeModelGetCurrentUserProfile();
    }

    public static System.IntPtr getVehiclePool(){
        return NativeModelGetVehiclePool();
    }

    public static System.IntPtr getPlayerPool(){
        return NativeModelGetPlayerPool();
    }
}
