/*
 * Bundles a key secret with a host, scope and policy, and defines equality and hashing by the
 * secret alone, so two tickets with equal secrets are equal whatever their host, scope or policy.
 */
using System;

internal sealed class SessionTicket
{
    private KeyMaterial _secret;
    private string _host;
    private SessionScope _scope;
    private SessionPolicy _policy;

    internal SessionTicket(KeyMaterial secret, string host, SessionScope scope, SessionPolicy policy)
    {
        _secret = secret;
        _host = host;
        _scope = scope;
        _policy = policy;
    }

    public KeyMaterial GetSecret()
    {
        return _secret;
    }

    public byte[] GetSecretBytes()
    {
        return _secret.aht();
    }

    public string GetHost()
    {
        return _host;
    }

    public SessionPolicy GetPolicy()
    {
        return _policy;
    }

    public SessionScope GetScope()
    {
        return _scope;
    }

    public override bool Equals(object obj)
    {
        SessionTicket other = obj as SessionTicket;
        if (other == null)
        {
            // A non-ticket argument, including null, falls back to reference equality, which gives
            // false here.
            return base.Equals(obj);
        }
        return GetSecret().Equals((object)other.GetSecret());
    }

    public override int GetHashCode()
    {
        // Hashes the secret to match Equals; a null secret makes this and Equals throw.
        return _secret.GetHashCode();
    }
}
