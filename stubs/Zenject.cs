// Stand-in for Zenject: [Inject] and a container that fills [Inject] fields, and constructor
// parameters, from the instances bound to it (the last bound instance of a fitting type).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
    }

    public class DiContainer
    {
        private readonly List<object> _instances = new List<object>();

        public DiContainer()
        {
            _instances.Add(this);
        }

        public T BindInstance<T>(T instance)
        {
            _instances.Add(instance);
            return instance;
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        private object Resolve(Type type)
        {
            return _instances.LastOrDefault(type.IsInstanceOfType);
        }

        /// <summary>
        /// Builds the type through its widest constructor and binds the result.
        /// </summary>
        public T Instantiate<T>()
        {
            var constructor = typeof(T).GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return BindInstance((T)constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray()));
        }

        public void Inject(object target)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(InjectAttribute)))
                    {
                        field.SetValue(target, Resolve(field.FieldType));
                    }
                }
            }
        }

        /// <summary>
        /// Injects every component of the object and of its children.
        /// </summary>
        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var component in gameObject.GetComponents<Component>())
            {
                Inject(component);
            }
            for (var i = 0; i < gameObject.transform.childCount; i++)
            {
                InjectGameObject(gameObject.transform.GetChild(i).gameObject);
            }
        }
    }
}
