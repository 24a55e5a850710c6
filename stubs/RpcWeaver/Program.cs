// Stand-in for Netcode's RPC code generation: makes each [Rpc(SendTo.X)] method return at once where X says it must not run
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace RpcWeaver
{
    public static class Program
    {
        private const string MarkerTypeName = "<RpcWeaved>";
        private const string RpcAttributeName = "Unity.Netcode.RpcAttribute";
        private const string NetworkBehaviourName = "Unity.Netcode.NetworkBehaviour";

        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: RpcWeaver <path-to-assembly.dll> [<dir-of-UnityEngine.dll>]");
                return 2;
            }
            try
            {
                return Weave(Path.GetFullPath(args[0]), args.Length > 1 ? Path.GetFullPath(args[1]) : null);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"RpcWeaver: error: {e.Message}");
                return 1;
            }
        }

        private static int Weave(string path, string referenceDir)
        {
            using var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(Path.GetDirectoryName(path));
            if (referenceDir != null) resolver.AddSearchDirectory(referenceDir);

            // Read everything into memory so the same paths can be written back.
            byte[] image = File.ReadAllBytes(path);
            string pdbPath = Path.ChangeExtension(path, ".pdb");
            bool symbols = File.Exists(pdbPath);
            AssemblyDefinition assembly;
            try
            {
                assembly = Read(image, symbols ? File.ReadAllBytes(pdbPath) : null, resolver);
            }
            catch (Exception e) when (symbols)
            {
                Console.WriteLine($"RpcWeaver: warning: cannot read symbols of {Path.GetFileName(path)} ({e.Message}); weaving without them");
                symbols = false;
                assembly = Read(image, null, resolver);
            }

            using (assembly)
            {
                ModuleDefinition module = assembly.MainModule;
                if (module.Types.Any(t => t.Namespace.Length == 0 && t.Name == MarkerTypeName))
                {
                    Console.WriteLine($"RpcWeaver: {Path.GetFileName(path)} is already woven");
                    return 0;
                }

                MethodReference shouldRun = null;
                int woven = 0;
                foreach (TypeDefinition type in module.GetTypes().ToList())
                {
                    foreach (MethodDefinition method in type.Methods)
                    {
                        CustomAttribute rpc = method.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == RpcAttributeName);
                        if (rpc == null)
                        {
                            continue;
                        }
                        if (method.IsStatic || !method.HasBody || method.ReturnType.MetadataType != MetadataType.Void)
                        {
                            Console.WriteLine($"RpcWeaver: warning: skipping {method.FullName}: an RPC must be a void instance method");
                            continue;
                        }
                        if (rpc.ConstructorArguments.Count == 0)
                        {
                            throw new InvalidOperationException($"{method.FullName}: [Rpc] has no SendTo argument");
                        }
                        shouldRun ??= module.ImportReference(FindRpcShouldRun(type, method));
                        int target = Convert.ToInt32(rpc.ConstructorArguments[0].Value);
                        InsertGuard(method, shouldRun, target);
                        woven++;
                    }
                }

                module.Types.Add(new TypeDefinition("", MarkerTypeName,
                    TypeAttributes.NotPublic | TypeAttributes.Abstract | TypeAttributes.Sealed | TypeAttributes.Class,
                    module.TypeSystem.Object));

                assembly.Write(path, new WriterParameters { WriteSymbols = symbols });
                Console.WriteLine($"RpcWeaver: wove {woven} RPC methods in {Path.GetFileName(path)}");
                return 0;
            }
        }

        private static AssemblyDefinition Read(byte[] image, byte[] pdb, IAssemblyResolver resolver)
        {
            var parameters = new ReaderParameters
            {
                AssemblyResolver = resolver,
                ReadSymbols = pdb != null,
            };
            if (pdb != null)
            {
                parameters.SymbolStream = new MemoryStream(pdb);
            }
            return AssemblyDefinition.ReadAssembly(new MemoryStream(image), parameters);
        }

        // The NetworkBehaviour.RpcShouldRun(SendTo) that the RPC's declaring type inherits.
        private static MethodDefinition FindRpcShouldRun(TypeDefinition type, MethodDefinition rpc)
        {
            for (TypeReference baseRef = type.BaseType; baseRef != null;)
            {
                TypeDefinition baseType = baseRef.Resolve()
                    ?? throw new InvalidOperationException($"cannot resolve {baseRef.FullName} (base of {type.FullName})");
                if (baseType.FullName == NetworkBehaviourName)
                {
                    return baseType.Methods.FirstOrDefault(m => m.Name == "RpcShouldRun" && m.Parameters.Count == 1)
                        ?? throw new InvalidOperationException($"{NetworkBehaviourName}.RpcShouldRun(SendTo) not found in {baseType.Module.FileName}");
                }
                baseRef = baseType.BaseType;
            }
            throw new InvalidOperationException($"{rpc.FullName}: [Rpc] method on a type that is not a {NetworkBehaviourName}");
        }

        // if (!this.RpcShouldRun(target)) return;
        private static void InsertGuard(MethodDefinition method, MethodReference shouldRun, int target)
        {
            // The woven call still sends nothing to other peers and runs the body only on the
            // local peer. Netcode's generated code, by contrast, serializes the arguments and
            // delivers the call to the SendTo targets.
            ILProcessor il = method.Body.GetILProcessor();
            Instruction first = method.Body.Instructions[0];
            il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
            il.InsertBefore(first, il.Create(OpCodes.Ldc_I4, target));
            il.InsertBefore(first, il.Create(OpCodes.Callvirt, shouldRun));
            il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
            il.InsertBefore(first, il.Create(OpCodes.Ret));
        }
    }
}
