/*
 * Turns item names from an ItemDictionary into live IItem instances. CreateItem finds the entry by
 * name and resolves its ClassName by reflection to a type in the JalneNix.ItemSystem.Items
 * namespace. It then creates that type through its parameterless constructor and, when the entry
 * asks for it, hands the entry to the new object for configuration. The two Debug methods time
 * reflection-based creation against a compiled constructor expression.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;


namespace JalneNix.ItemSystem
{
    public class ItemFactory
    {
        ItemDictionary Dictionary { get; }
        public ItemFactory(ItemDictionary dictionary)
        {
            Dictionary = dictionary;
        }
        IItem InternalCreateItem(Type type)
        {
            // Activator needs a public parameterless constructor. A null type, as produced by an
            // unresolved class name, makes it throw before the IItem check runs.
            var instance = Activator.CreateInstance(type);
            if (instance is IItem) return instance as IItem;
            else throw new ArgumentException("ItemFactory: The type " + type.Name + " does not implement IItem.");
        }

        public ItemDictionaryEntry GetEntry(string dictionaryName)
        {
            // Linear scan: with duplicate names the first entry wins, and an unknown name yields
            // null.
            return Dictionary.Entries.Where(a => a.Name == dictionaryName).FirstOrDefault();
        }

        public IItem CreateItem(string dictionaryName)
        {
            var entry = GetEntry(dictionaryName);
            if (entry == null) throw new ArgumentException("ItemFactory: No such item " + dictionaryName + " in ItemDictionary");
            var item = InternalCreateItem(entry.ClassName);
            if (entry.UseEntry)
            {
                // If the class does not derive from ItemEntried, only a warning is logged and the
                // item is returned without the entry's settings.
                if (item is Items.ItemEntried) (item as Items.ItemEntried).SetParams(entry);
                else UnityEngine.Debug.LogWarning("ItemFactory: " + entry.ClassName + "is not derived from ItemEntried. UseEntry option can be used only when the class is derived from ItemEntried.");
            }
            return item;
        }
        IItem InternalCreateItem(string className)
        {
            // Without an assembly-qualified name, Type.GetType looks only in the executing
            // assembly and the core library, and returns null if the class is not found there.
            return InternalCreateItem(Type.GetType("JalneNix.ItemSystem.Items." + className));
        }



        //Debug purpose
        public void Debug_CreateItemWithReflectionTest(string className, int iteration)
        {
            Type type = Type.GetType("JalneNix.ItemSystem.Items." + className);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            for (int i = 0; i < iteration; i++)
            {
                Activator.CreateInstance(type);
            }
            stopwatch.Stop();
            UnityEngine.Debug.Log($"Debug_CreateItemWithReflectionTest: {stopwatch.ElapsedTicks} ticks");
        }

        public void Debug_CreateItemWithExpressionTest(string className, int iteration)
        {
            NewExpression newExp = Expression.New(Type.GetType("JalneNix.ItemSystem.Items." + className)); // Construct NewExpression to express New MyType()
            // The expression is compiled before the stopwatch starts, so only the per-call cost is
            // timed. ElapsedTicks counts Stopwatch ticks, not TimeSpan ticks.
            Func<IItem> myMethodCall = Expression.Lambda<Func<IItem>>(newExp).Compile(); // Create a lambda that represents the NewExpression above and compile it so you can call it.

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            for (int i = 0; i < iteration; i++)
            {
                myMethodCall();
            }
            stopwatch.Stop();
            UnityEngine.Debug.Log($"Debug_CreateItemWithExpressionTest: {stopwatch.ElapsedTicks} ticks");
        }

    }

}
