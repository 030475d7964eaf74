public enum AuthScheme
{
    None, // No authentication required (public endpoints)
    ApiKey, // Requires API Key authentication
    Jwt, // Requires only JWT token (no specific scopes)
    JwtWithScope // Requires JWT token + specific permissions/roles
}
