/*
 * Event argument types for logins, named application events, screen changes and notifications,
 * plus two method attributes whose static CheckFilter reads a handler method's filter strings by
 * reflection and decides whether it runs for a given event name or notification type. Matching
 * ignores case using invariant culture, and a method with no filter attribute accepts everything.
 */
using System;
using System.Linq;
using System.Reflection;

namespace PrideNix.DesktopApp.Core.Controllers
{
    public class ApplicationLoginEventArgs : EventArgs
    {
        public string Username { get; set; }
        public int? Account { get; set; }

        public ApplicationLoginEventArgs(string username, int? account)
        {
            this.Username = username;
            this.Account = account;
        }
    }

	public class ApplicationEventArgs : EventArgs
	{
		public ApplicationEventArgs(string eventName) {
			this.EventName = eventName;
		}
		public bool Handled { get; set; }
		public string EventName { get; set; }
        public object Data { get; set; }
	}
	/// <summary>
	/// Typed variant that keeps its payload in the base Data property, so code holding it as
	/// ApplicationEventArgs sees the same object.
	/// </summary>
	public class ApplicationEventArgs<T> : ApplicationEventArgs
	{
		public ApplicationEventArgs(string eventName) : base(eventName) { }
		public ApplicationEventArgs(string eventName, T data) : base(eventName) {
            this.Data = data;
		}
		public new T Data
		{
			// Casts on every read. A payload of another type throws InvalidCastException, and a
			// null payload (as left by the name-only constructor) throws when T is a value type.
			get { return (T)base.Data; }
			set { base.Data = value; }
		}
	}

	public class ChangeScreenEventArgs
	{
		public ChangeScreenEventArgs(string screen)
		{
			this.Screen = screen;
		}
		 public string Screen { get; set; }
	}

	public class NotificationEventArgs : EventArgs
	{
		public NotificationEventArgs(Models.Notification data) { 
			this.Notification = data; 
		}
		public bool Handled { get; set; }
		public string EventName { get; set; }
		public Models.Notification Notification { get; set; }
	}


	/// <summary>
	/// Declares which events a method should be executed on
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ApplicationEventFilterAttribute : Attribute
	{
		public string Filter { get; set; }
		public ApplicationEventFilterAttribute(string filter)
		{
			this.Filter = filter;
		}

		/// <summary>
		/// Returns true as soon as one attribute's Filter equals eventName. Example: a method
		/// tagged "Login" and "Logout" passes for "LOGIN" and fails for "Sync", and an untagged
		/// method passes for both.
		/// </summary>
		public static bool CheckFilter(MethodInfo method, string eventName)
		{
			var foundFilters = method.GetCustomAttributes<ApplicationEventFilterAttribute>();
			if (foundFilters != null)
			{
				foreach (var filter in foundFilters)
				{
					if (string.Equals(eventName, filter.Filter, StringComparison.InvariantCultureIgnoreCase))
					{
						return true;
					}
				}
				return foundFilters.FirstOrDefault() == null; // if any annotations were set then they must be hit. otherwise event allowed
			}
			return true;
		}
	}

	/// <summary>
	/// Declares which notifications a method should be executed on
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class NotificationEventFilterAttribute : Attribute
	{
		public string Filter { get; set; }
		public NotificationEventFilterAttribute(string filter)
		{
			this.Filter = filter;
		}

		/// <summary>
		/// Same rule as the application filter, matched against notification.Type.
		/// </summary>
		public static bool CheckFilter(MethodInfo method, Models.Notification notification)
		{
			var foundFilters = method.GetCustomAttributes<NotificationEventFilterAttribute>();
			if (foundFilters != null)
			{
				foreach (var filter in foundFilters)
				{
					if (string.Equals(notification.Type, filter.Filter, StringComparison.InvariantCultureIgnoreCase))
					{
						return true;
					}
				}
				return foundFilters.FirstOrDefault() == null; // if any annotations were set then they must be hit. otherwise event allowed
			}
			return true;
		}
	}
}
