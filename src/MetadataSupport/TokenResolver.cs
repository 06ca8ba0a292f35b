/*
 * Turns metadata tokens into runtime field and type handles through one module handle, taken from
 * the first module of the assembly holding TokenResolver, so tokens must come from that module.
 */
using System;
using System.Runtime.CompilerServices;

namespace MetadataSupport
{
    internal class TokenResolver
    {
        internal static RuntimeFieldHandle ResolveFieldHandle(int token)
        {
            return moduleHandle.GetRuntimeFieldHandleFromMetadataToken(token);
        }

        internal static RuntimeTypeHandle ResolveTypeHandle(int token)
        {
            return moduleHandle.GetRuntimeTypeHandleFromMetadataToken(token);
        }

        internal static ModuleHandle moduleHandle = typeof(TokenResolver).Assembly.GetModules()[0].ModuleHandle;
    }
}
