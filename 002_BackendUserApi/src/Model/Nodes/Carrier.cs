/*
 * Identifies a VPN carrier by id and name, and holds an access token that can change after
 * construction.
 */
using System;
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;

namespace Backend.UserApi.Model.Nodes
{
    /// <summary>
    /// Representing VPN carrier
    /// </summary>
    public class Carrier
    {
        public event EventHandler TokenUpdated;

        public Carrier(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public Carrier(string id, string name, string token)
        {
            Id = id;
            Name = name;
            Token = token;
        }

        [StringifyIncluded]
        public string Id { get; }

        public string Token { get; private set; }

        [StringifyIncluded]
        public string Name { get; }

        /// <summary>
        /// A null, empty or whitespace-only token counts as absent.
        /// </summary>
        public bool AccessTokenExists => !string.IsNullOrWhiteSpace(Token);

        public void UpdateToken(string token)
        {
            Token = token;
            // Raised after every call, even when the token is null or unchanged; handlers read the
            // new value from Token.
            TokenUpdated?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString() => $"({this.AttributesToString()})";
    }
}
