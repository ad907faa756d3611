// Stands in for the Microsoft.Windows.CsWin32 generator's output (not served): Windows.Win32.Foundation types
// that 009 uses, generated public ("public": true). Declarations only.
using global::System;
using global::System.Diagnostics;

namespace Windows.Win32.Foundation
{
    [DebuggerDisplay("{Value}")]
    public readonly partial struct BOOL : IEquatable<BOOL>
    {
        public readonly int Value;
        public BOOL(int value) => this.Value = value;
        public BOOL(bool value) => this.Value = value ? 1 : 0;
        public static implicit operator int(BOOL value) => value.Value;
        public static explicit operator BOOL(int value) => new BOOL(value);
        public static implicit operator bool(BOOL value) => value.Value != 0;
        public static implicit operator BOOL(bool value) => new BOOL(value);
        public static bool operator ==(BOOL left, BOOL right) => left.Value == right.Value;
        public static bool operator !=(BOOL left, BOOL right) => !(left == right);
        public bool Equals(BOOL other) => this.Value == other.Value;
        public override bool Equals(object? obj) => obj is BOOL other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
        public override string ToString() => $"0x{this.Value:x}";
    }

    [DebuggerDisplay("{Value}")]
    public readonly partial struct BOOLEAN : IEquatable<BOOLEAN>
    {
        public readonly byte Value;
        public BOOLEAN(byte value) => this.Value = value;
        public BOOLEAN(bool value) => this.Value = value ? (byte)1 : (byte)0;
        public static implicit operator byte(BOOLEAN value) => value.Value;
        public static explicit operator BOOLEAN(byte value) => new BOOLEAN(value);
        public static implicit operator bool(BOOLEAN value) => value.Value != 0;
        public static implicit operator BOOLEAN(bool value) => new BOOLEAN(value);
        public static bool operator ==(BOOLEAN left, BOOLEAN right) => left.Value == right.Value;
        public static bool operator !=(BOOLEAN left, BOOLEAN right) => !(left == right);
        public bool Equals(BOOLEAN other) => this.Value == other.Value;
        public override bool Equals(object? obj) => obj is BOOLEAN other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
        public override string ToString() => $"0x{this.Value:x}";
    }

    [DebuggerDisplay("{Value}")]
    public readonly partial struct HANDLE : IEquatable<HANDLE>
    {
        public readonly IntPtr Value;
        public HANDLE(IntPtr value) => this.Value = value;
        public static HANDLE Null => default;
        public bool IsNull => Value == default;
        public static readonly HANDLE INVALID_HANDLE_VALUE = new HANDLE(new IntPtr(-1));
        public static implicit operator IntPtr(HANDLE value) => value.Value;
        public static explicit operator HANDLE(IntPtr value) => new HANDLE(value);
        public static bool operator ==(HANDLE left, HANDLE right) => left.Value == right.Value;
        public static bool operator !=(HANDLE left, HANDLE right) => !(left == right);
        public bool Equals(HANDLE other) => this.Value == other.Value;
        public override bool Equals(object? obj) => obj is HANDLE other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
        public override string ToString() => $"0x{this.Value:x}";
    }

    [DebuggerDisplay("{Value}")]
    public readonly unsafe partial struct PWSTR : IEquatable<PWSTR>
    {
        /// <summary>
        /// No Length or AsSpan is declared, unlike the generated PWSTR, which counts the characters
        /// up to the first null and offers them as a span; code calling either does not build
        /// against this stub.
        /// </summary>
        public readonly char* Value;
        public PWSTR(char* value) => this.Value = value;
        public static implicit operator char*(PWSTR value) => value.Value;
        public static implicit operator PWSTR(char* value) => new PWSTR(value);
        public static bool operator ==(PWSTR left, PWSTR right) => left.Value == right.Value;
        public static bool operator !=(PWSTR left, PWSTR right) => !(left == right);
        public bool Equals(PWSTR other) => this.Value == other.Value;
        public override bool Equals(object? obj) => obj is PWSTR other && this.Equals(other);
        public override int GetHashCode() => unchecked((int)this.Value);
        public override string? ToString() => this.Value is null ? null : new string(this.Value);
    }

    [DebuggerDisplay("{Value}")]
    public readonly unsafe partial struct PCWSTR : IEquatable<PCWSTR>
    {
        /// <summary>
        /// As with PWSTR, the generated PCWSTR's Length and read-only AsSpan are missing here.
        /// </summary>
        public readonly char* Value;
        public PCWSTR(char* value) => this.Value = value;
        public static explicit operator char*(PCWSTR value) => value.Value;
        public static implicit operator PCWSTR(char* value) => new PCWSTR(value);
        public static implicit operator PCWSTR(PWSTR value) => new PCWSTR(value.Value);
        public bool Equals(PCWSTR other) => this.Value == other.Value;
        public override bool Equals(object? obj) => obj is PCWSTR other && this.Equals(other);
        public override int GetHashCode() => unchecked((int)this.Value);
        public override string? ToString() => this.Value is null ? null : new string(this.Value);
    }

    [DebuggerDisplay("{Value}")]
    public readonly unsafe partial struct PZZWSTR : IEquatable<PZZWSTR>
    {
        public readonly char* Value;
        public PZZWSTR(char* value) => this.Value = value;
        public static implicit operator char*(PZZWSTR value) => value.Value;
        public static implicit operator PZZWSTR(char* value) => new PZZWSTR(value);
        public bool Equals(PZZWSTR other) => this.Value == other.Value;
        public override bool Equals(object? obj) => obj is PZZWSTR other && this.Equals(other);
        public override int GetHashCode() => unchecked((int)this.Value);
    }

    [DebuggerDisplay("{Value}")]
    public readonly partial struct NTSTATUS : IEquatable<NTSTATUS>
    {
        public readonly int Value;
        public NTSTATUS(int value) => this.Value = value;
        public static implicit operator int(NTSTATUS value) => value.Value;
        public static explicit operator NTSTATUS(int value) => new NTSTATUS(value);
        public static bool operator ==(NTSTATUS left, NTSTATUS right) => left.Value == right.Value;
        public static bool operator !=(NTSTATUS left, NTSTATUS right) => !(left == right);
        public bool Equals(NTSTATUS other) => this.Value == other.Value;
        public override bool Equals(object? obj) => obj is NTSTATUS other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
        public override string ToString() => $"0x{this.Value:x}";

        public Severity SeverityCode => (Severity)(((uint)this.Value & 0xc0000000) >> 30);

        public enum Severity
        {
            Success,
            Informational,
            Warning,
            Error,
        }
    }

    public enum WAIT_EVENT : uint
    {
        WAIT_OBJECT_0 = 0x00000000,
        WAIT_ABANDONED = 0x00000080,
        WAIT_IO_COMPLETION = 0x000000C0,
        WAIT_TIMEOUT = 0x00000102,
        WAIT_FAILED = 0xFFFFFFFF,
    }

    public partial struct PROPERTYKEY
    {
        public global::System.Guid fmtid;
        public uint pid;
    }
}
