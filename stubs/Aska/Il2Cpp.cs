// Plain stand-in for the IL2CPP runtime and Il2CppInterop, for running the plug-in outside the game.
// Not their code: objects live in real native blocks (class pointer, monitor, then fields) so that
// code reading fields, lists and arrays with Marshal reads what it would in the game.
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>Names the fields a class keeps in its native block, readable through IL2CPP's field offsets.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class NativeFieldsAttribute(params string[] names) : Attribute
    {
        public string[] Names { get; } = names;
    }

    /// <summary>
    /// A managed view of a native object. The first view made of an object holds its state; any later
    /// view made from the same pointer reads and writes that state.
    /// </summary>
    public class Il2CppObjectBase
    {
        private static readonly Dictionary<IntPtr, Il2CppObjectBase> Objects = new();

        public IntPtr Pointer { get; }

        /// <summary>Allocates a new native object of this view's class.</summary>
        protected Il2CppObjectBase()
        {
            Pointer = Runtime.IL2CPP.Allocate(GetType());
            Take();
        }

        protected Il2CppObjectBase(IntPtr pointer)
        {
            Pointer = pointer;
            Take();
        }

        private void Take()
        {
            if (Marshal.ReadIntPtr(Pointer) == IntPtr.Zero)
                Marshal.WriteIntPtr(Pointer, Runtime.IL2CPP.ClassOf(GetType()).Klass);
            Objects.TryAdd(Pointer, this);
        }

        /// <summary>The view that holds the object's state.</summary>
        protected internal Il2CppObjectBase Real => Objects[Pointer];

        internal static Il2CppObjectBase? Find(IntPtr pointer) =>
            pointer != IntPtr.Zero && Objects.TryGetValue(pointer, out var o) ? o : null;

        /// <summary>The object as T when its real class is a T, else null.</summary>
        public T? TryCast<T>() where T : Il2CppObjectBase => Real as T;

        protected IntPtr FieldAddress(string name) => Pointer + (int)Runtime.IL2CPP.ClassOf(Real.GetType()).Offsets[name];

        /// <summary>The object a native field points to.</summary>
        protected T ObjectField<T>(string name) where T : Il2CppObjectBase => (T)Find(Marshal.ReadIntPtr(FieldAddress(name)))!;

        protected void SetObjectField(string name, Il2CppObjectBase value) => Marshal.WriteIntPtr(FieldAddress(name), value.Pointer);
    }
}

namespace Il2CppInterop.Runtime
{
    public static unsafe class IL2CPP
    {
        internal sealed class ClassInfo
        {
            public IntPtr Klass;
            public Type Type = null!;
            public readonly Dictionary<string, uint> Offsets = new();
            public int Size;
        }

        private static readonly Dictionary<Type, ClassInfo> ByType = new();
        private static readonly Dictionary<IntPtr, ClassInfo> ByKlass = new();
        private static readonly List<(ClassInfo Class, string Name)> Fields = new() { (null!, "") };

        internal static ClassInfo ClassOf(Type type)
        {
            if (ByType.TryGetValue(type, out var info)) return info;
            info = new ClassInfo { Klass = Marshal.AllocHGlobal(16), Type = type };
            uint offset = (uint)(2 * IntPtr.Size);
            var chain = new List<Type>();
            for (var t = type; t != null; t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var a in t.GetCustomAttributes(typeof(InteropTypes.NativeFieldsAttribute), false))
                    foreach (var name in ((InteropTypes.NativeFieldsAttribute)a).Names)
                    {
                        info.Offsets[name] = offset;
                        offset += 8;
                    }
            info.Size = (int)offset;
            ByType[type] = info;
            ByKlass[info.Klass] = info;
            return info;
        }

        /// <summary>A zeroed native block; the class pointer is written by the view that takes it.</summary>
        internal static IntPtr Allocate(Type? type, int extra = 0)
        {
            int size = (type == null ? 4 * IntPtr.Size : ClassOf(type).Size) + extra;
            IntPtr block = Marshal.AllocHGlobal(size);
            new Span<byte>((void*)block, size).Clear();
            return block;
        }

        public static IntPtr il2cpp_object_get_class(IntPtr obj) => Marshal.ReadIntPtr(obj);

        /// <summary>The handle of the named field, or zero where the class has no such field.</summary>
        public static IntPtr GetIl2CppField(IntPtr klass, string name)
        {
            if (!ByKlass.TryGetValue(klass, out var info) || !info.Offsets.ContainsKey(name)) return IntPtr.Zero;
            Fields.Add((info, name));
            return Fields.Count - 1;
        }

        public static uint il2cpp_field_get_offset(IntPtr field) => Fields[(int)field].Class.Offsets[Fields[(int)field].Name];

        public static IntPtr il2cpp_domain_get() => 1;

        public static IntPtr il2cpp_thread_attach(IntPtr domain) => domain;
    }

    public static class Il2CppType
    {
        public static Il2CppSystem.Type From(System.Type type) => new(type);
    }

    public static class DelegateSupport
    {
        /// <summary>The same method behind a delegate of the runtime's type.</summary>
        public static T ConvertDelegate<T>(Delegate d) where T : Delegate => (T)Delegate.CreateDelegate(typeof(T), d.Target, d.Method);
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        internal static readonly HashSet<Type> Registered = new();

        public static void RegisterTypeInIl2Cpp<T>() where T : class => Registered.Add(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>A native array: class pointer, monitor, bounds, length, then the elements.</summary>
    public abstract class Il2CppArrayBase<T> : Il2CppObjectBase
    {
        protected static readonly int Header = 4 * IntPtr.Size;

        protected Il2CppArrayBase(int length, int elementSize) : base(IL2CPP.Allocate(null, length * elementSize))
        {
            Marshal.WriteIntPtr(Pointer, 3 * IntPtr.Size, length);
        }

        public int Length => (int)Marshal.ReadIntPtr(Pointer, 3 * IntPtr.Size);

        public abstract T this[int index] { get; set; }
    }

    public sealed class Il2CppStructArray<T> : Il2CppArrayBase<T> where T : unmanaged
    {
        public Il2CppStructArray(long length) : base((int)length, System.Runtime.CompilerServices.Unsafe.SizeOf<T>()) { }

        public override unsafe T this[int index]
        {
            get => ((T*)(Pointer + Header))[index];
            set => ((T*)(Pointer + Header))[index] = value;
        }

        public static implicit operator Il2CppStructArray<T>(T[] items)
        {
            var array = new Il2CppStructArray<T>(items.Length);
            for (int i = 0; i < items.Length; i++) array[i] = items[i];
            return array;
        }
    }

    public sealed class Il2CppReferenceArray<T> : Il2CppArrayBase<T> where T : Il2CppObjectBase
    {
        public Il2CppReferenceArray(long length) : base((int)length, IntPtr.Size) { }

        public override T this[int index]
        {
            get => (T)Find(Marshal.ReadIntPtr(Pointer, Header + index * IntPtr.Size))!;
            set => Marshal.WriteIntPtr(Pointer, Header + index * IntPtr.Size, value?.Pointer ?? IntPtr.Zero);
        }

        public static implicit operator Il2CppReferenceArray<T>(T[] items)
        {
            var array = new Il2CppReferenceArray<T>(items.Length);
            for (int i = 0; i < items.Length; i++) array[i] = items[i];
            return array;
        }
    }
}

namespace Il2CppSystem
{
    public class Type(System.Type type) : Object
    {
        public System.Type ManagedType { get; } = type;
    }

    public class Object : Il2CppObjectBase
    {
        public Object() { }
        public Object(IntPtr pointer) : base(pointer) { }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>A list whose _items array and _size live in its native block, as the runtime keeps them.</summary>
    [NativeFields("_items", "_size")]
    public class List<T> : Il2CppSystem.Object where T : Il2CppObjectBase
    {
        public List() { }
        public List(IntPtr pointer) : base(pointer) { }

        private IntPtr Items
        {
            get => Marshal.ReadIntPtr(FieldAddress("_items"));
            set => Marshal.WriteIntPtr(FieldAddress("_items"), value);
        }

        public int Count
        {
            get => Marshal.ReadInt32(FieldAddress("_size"));
            private set => Marshal.WriteInt32(FieldAddress("_size"), value);
        }

        public T this[int index] => (T)Find(Marshal.ReadIntPtr(Items, (4 + index) * IntPtr.Size))!;

        public void Add(T item)
        {
            var items = Items == IntPtr.Zero ? null : (Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<T>)Find(Items)!;
            if (items == null || items.Length == Count)
            {
                var grown = new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<T>(Math.Max(4, Count * 2));
                for (int i = 0; i < Count; i++) grown[i] = this[i];
                Items = grown.Pointer;
                items = grown;
            }
            items[Count] = item;
            Count++;
        }

        public void Clear() => Count = 0;
    }
}

namespace Il2CppSystem.Threading.Tasks
{
    /// <summary>A task that the game completes when its work is done.</summary>
    public class Task : Il2CppSystem.Object
    {
        public bool IsCompleted { get; set; }

        public static Task CompletedTask => new() { IsCompleted = true };
    }
}
