/*
 * Provides one shared MessagePack resolver and serializer options, a composite of only the
 * standard resolver, built once at type initialization.
 */
using MessagePack;
using MessagePack.Resolvers;

namespace JalneNix
{
    public static class MessagePackUtility
    {
        public static IFormatterResolver Resolver { get; } = CompositeResolver.Create(StandardResolver.Instance);

        public static MessagePackSerializerOptions DefaultOptions { get; } =
            MessagePackSerializerOptions.Standard.WithResolver(Resolver);
    }
}
