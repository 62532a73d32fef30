/*
 * Represents a sign-in method as a lowercase name, with shared instances for the known methods and
 * Parse turning text into one of them.
 */
using System;
using System.Linq;

namespace Backend.UserApi.Misc
{
    public class AuthenticationMethod
    {
        public static readonly AuthenticationMethod OAuth = new("OAuth");

        public static readonly AuthenticationMethod Live = new("Live");

        public static readonly AuthenticationMethod Google = new("Google");

        public static readonly AuthenticationMethod Twitter = new("Twitter");

        public static readonly AuthenticationMethod Facebook = new("Facebook");

        public static readonly AuthenticationMethod Anonymous = new("Anonymous");

        public static readonly AuthenticationMethod Firebase = new("Firebase");

        public static readonly AuthenticationMethod GitHub = new("GitHub");

        public static readonly AuthenticationMethod Aura = new("Aura");

        public static readonly AuthenticationMethod[] Choices =
        {
            OAuth, Live, Google, Twitter, Facebook, Anonymous, Firebase, GitHub, Aura
        };

        private AuthenticationMethod(string methodName)
        {
            // Names are stored lowercase, so Method for Google is "google", and ToString returns
            // the same text.
            Method = methodName.ToLowerInvariant();
        }

        public virtual string Method { get; }

        /// <summary>
        /// Matches known methods ignoring case and returns the shared instance, so Parse("GOOGLE")
        /// returns Google itself. An unknown name gives a new lowercased instance on each call, and
        /// since Equals is not overridden, two such results are different objects.
        /// </summary>
        public static AuthenticationMethod Parse(string method)
        {
            Check.NotNull(method, nameof(method));
            return Choices.FirstOrDefault(x => x.Method.Equals(method, StringComparison.OrdinalIgnoreCase)) ??
                   new AuthenticationMethod(method);
        }

        public override string ToString() => Method;
    }
}
