/*
 * Exposes the current process's architecture as an injectable property.
 */
using System.Runtime.InteropServices;

namespace GG.Services.OSInfo;

public interface IRuntimeInformationProvider
{
    Architecture ProcessArchitecture { get; }
}
