using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ArtStudio;

namespace StdNative
{
    /// <summary>
    /// The core's wide string: a pointer to a zero-terminated UTF-16 buffer.
    /// </summary>
    public unsafe struct WString
    {
        public char* m_pBuffer;
    }

    /// <summary>
    /// The core's narrow string: a pointer to a zero-terminated 8-bit buffer.
    /// </summary>
    public unsafe struct AString
    {
        public byte* m_pBuffer;
    }

    /// <summary>
    /// Owns a WString and its buffer in unmanaged memory until Dispose.
    /// </summary>
    public unsafe class NativeWideString : IDisposable
    {
        WString* m_pString;

        public NativeWideString(string Text)
        {
            m_pString = (WString*)Marshal.AllocHGlobal(sizeof(WString));
            m_pString->m_pBuffer = (char*)Marshal.StringToHGlobalUni(Text);
        }

        public NativeWideString(NativeWideString Other)
            : this(Other.ToString())
        {
        }

        public override string ToString()
        {
            return Utils.StdToStr(m_pString);
        }

        public void Dispose()
        {
            if (null != m_pString)
            {
                Core.delete(m_pString->m_pBuffer);
                Core.delete(m_pString);
                m_pString = null;
            }
        }
    }

    /// <summary>
    /// A parameter's name as the core keeps it, in an AString.
    /// </summary>
    public unsafe class NativeParamName : IDisposable
    {
        AString* m_pName;

        public NativeParamName(string Name)
        {
            m_pName = (AString*)Marshal.AllocHGlobal(sizeof(AString));
            m_pName->m_pBuffer = (byte*)Marshal.StringToHGlobalAnsi(Name);
        }

        public override string ToString()
        {
            return Utils.StdToStrA(m_pName);
        }

        public void Dispose()
        {
            if (null != m_pName)
            {
                Core.delete(m_pName->m_pBuffer);
                Core.delete(m_pName);
                m_pName = null;
            }
        }
    }

    /// <summary>
    /// A layer's parameter values by name.
    /// </summary>
    public class NativeParamMap : IDisposable
    {
        Dictionary<string, sVector4> m_Values;

        public NativeParamMap()
        {
            m_Values = new Dictionary<string, sVector4>();
        }

        public NativeParamMap(NativeParamMap Other)
        {
            m_Values = new Dictionary<string, sVector4>(Other.m_Values);
        }

        public sVector4 this[string Name]
        {
            get { return m_Values[Name]; }
            set { m_Values[Name] = value; }
        }

        public void Dispose()
        {
            m_Values.Clear();
        }
    }
}
