using System.Runtime.InteropServices;

// The host program creates DMClient through COM (regasm registers the public types); the Guid is the
// type library's.
[assembly: ComVisible(true)]
[assembly: Guid("84F4854D-D2F4-4CB8-9E22-1065EA08800E")]
