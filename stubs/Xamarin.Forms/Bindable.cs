// Stand-in for Xamarin.Forms (not the real library): bindable properties, bindings that follow INotifyPropertyChanged, and the element tree.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
	public enum BindingMode { Default, OneWay }

	public sealed class BindableProperty
	{
		public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

		public string PropertyName { get; private set; }
		public Type ReturnType { get; private set; }
		public object DefaultValue { get; private set; }
		internal BindingPropertyChangedDelegate Changed;

		public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
		{
			if (defaultValue == null && returnType.IsValueType)
				defaultValue = Activator.CreateInstance(returnType);
			return new BindableProperty { PropertyName = propertyName, ReturnType = returnType, DefaultValue = defaultValue, Changed = propertyChanged };
		}

		public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue)
			=> Create(propertyName, returnType, declaringType, defaultValue);
	}

	public abstract class BindableObject : INotifyPropertyChanged
	{
		public static readonly BindableProperty BindingContextProperty = BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null, propertyChanged: (b, o, n) =>
		{
			foreach (var binding in b.bindings.Values.ToList())
				binding.Apply();
			b.OnBindingContextChanged();
		});

		readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
		readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
		bool contextSetByHand;

		public event PropertyChangedEventHandler PropertyChanged;

		public object BindingContext
		{
			get { return GetValue(BindingContextProperty); }
			set { SetValue(BindingContextProperty, value); }
		}

		public object GetValue(BindableProperty property) => values.TryGetValue(property, out var value) ? value : property.DefaultValue;

		public void SetValue(BindableProperty property, object value)
		{
			if (property == BindingContextProperty)
				contextSetByHand = true;
			Store(property, value);
		}

		/// <summary>
		/// Raises only PropertyChanged, with no PropertyChanging event and no value validation or
		/// coercion, unlike Xamarin.Forms.
		/// </summary>
		internal void Store(BindableProperty property, object value)
		{
			var old = GetValue(property);
			if (property == BindingContextProperty ? ReferenceEquals(old, value) : Equals(old, value))
				return;
			values[property] = value;
			OnPropertyChanged(property.PropertyName);
			property.Changed?.Invoke(this, old, value);
		}

		/// <summary>
		/// The mode is ignored and values flow only from source to target, unlike Xamarin.Forms,
		/// where two-way bindings also write back to the source.
		/// </summary>
		public void SetBinding(BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default)
		{
			var binding = new BindingExpression(this, targetProperty, path);
			if (bindings.TryGetValue(targetProperty, out var old))
				old.Detach();
			bindings[targetProperty] = binding;
			binding.Apply();
		}

		public static void SetInheritedBindingContext(BindableObject bindable, object value)
		{
			if (!bindable.contextSetByHand)
				bindable.Store(BindingContextProperty, value);
		}

		protected virtual void OnBindingContextChanged()
		{
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	public static class BindableObjectExtensions
	{
		public static void SetBinding<TSource>(this BindableObject self, BindableProperty targetProperty, Expression<Func<TSource, object>> sourceProperty, BindingMode mode = BindingMode.Default)
			=> self.SetBinding(targetProperty, BindingExpression.PathOf(sourceProperty), mode);
	}

	sealed class BindingExpression
	{
		readonly BindableObject target;
		readonly BindableProperty property;
		readonly string[] parts;
		readonly List<KeyValuePair<INotifyPropertyChanged, string>> watched = new List<KeyValuePair<INotifyPropertyChanged, string>>();

		public BindingExpression(BindableObject target, BindableProperty property, string path)
		{
			this.target = target;
			this.property = property;
			// Paths split on dots only; Xamarin.Forms also accepts indexers such as [0], which
			// this stub would treat as a property name.
			parts = string.IsNullOrEmpty(path) || path == "." ? new string[0] : path.Split('.');
		}

		public static string PathOf(LambdaExpression lambda)
		{
			var names = new List<string>();
			var e = lambda.Body;
			while (e is UnaryExpression u)
				e = u.Operand;
			while (e is MemberExpression m)
			{
				names.Insert(0, m.Member.Name);
				e = m.Expression;
			}
			return string.Join(".", names);
		}

		public void Detach()
		{
			foreach (var source in watched)
				source.Key.PropertyChanged -= OnSourceChanged;
			watched.Clear();
		}

		public void Apply()
		{
			Detach();
			var current = target.BindingContext;
			for (int i = 0; i < parts.Length && current != null; i++)
			{
				if (current is INotifyPropertyChanged source)
				{
					source.PropertyChanged += OnSourceChanged;
					watched.Add(new KeyValuePair<INotifyPropertyChanged, string>(source, parts[i]));
				}
				current = Member(current, parts[i])?.GetValue(current);
			}
			target.Store(property, current == null ? property.DefaultValue : ConvertTo(current, property.ReturnType));
		}

		void OnSourceChanged(object sender, PropertyChangedEventArgs e)
		{
			if (watched.Any(w => w.Key == sender && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == w.Value)))
				Apply();
		}

		static PropertyInfo Member(object source, string name) => source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);

		static object ConvertTo(object value, Type type)
		{
			if (type.IsInstanceOfType(value))
				return value;
			if (type == typeof(string))
				return value.ToString();
			var implicitOperator = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
			return implicitOperator != null ? implicitOperator.Invoke(null, new[] { value }) : value;
		}
	}

	public abstract class Element : BindableObject
	{
		Element parent;

		public Element Parent
		{
			get { return parent; }
			set
			{
				if (parent == value)
					return;
				parent = value;
				SetInheritedBindingContext(this, value?.BindingContext);
			}
		}

		internal virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

		internal void Adopt(Element child)
		{
			if (child != null)
				child.Parent = this;
		}

		protected override void OnBindingContextChanged()
		{
			foreach (var child in LogicalChildren.Where(c => c != null).ToList())
				SetInheritedBindingContext(child, BindingContext);
			base.OnBindingContextChanged();
		}
	}
}
