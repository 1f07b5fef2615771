/*
 * Builds System.Text.Json options that read and write Node trees polymorphically. A resolver
 * modifier attaches a discriminator property naming the concrete subclass to the Node base type
 * only, and ObjectToValueConverter handles values typed as object. Get creates a new options
 * instance on each call.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Lanlavik.PV.Engine.Parser;

namespace Lanlavik.PV.Engine.Fertilizing.BackOffice
{
    /// <summary>
    /// Configure la désérialisation/sérialisation JSON pour les types polymorphiques (classes dérivées de <see cref="Node"/>).
    /// </summary>
    public static class NodeJsonSerializerOptions
    {
        /// <summary>
        /// Retourne les options JSON avec un modifier pour le polymorphisme des <see cref="Node"/>.
        /// </summary>
        public static JsonSerializerOptions Get()
        {
            return new JsonSerializerOptions
            {
                TypeInfoResolver = new DefaultJsonTypeInfoResolver
                {
                    Modifiers =
                    {
                        typeInfo =>
                        {
                            // Only the contract for Node itself receives polymorphism options, so
                            // a member declared with a derived type such as BinaryNode is written
                            // without the discriminator.
                            if (typeInfo.Type == typeof(Node))
                            {
                                // Discriminator strings are written into the JSON, so renaming one
                                // makes existing payloads unreadable; IfThenElseNode is stored as
                                // "ConditionalNode". With IgnoreUnrecognizedTypeDiscriminators
                                // false, an unlisted discriminator makes deserialization fail
                                // instead of falling back to Node. A Node subclass missing from
                                // this list cannot be serialized through a Node-typed member.
                                typeInfo.PolymorphismOptions = new JsonPolymorphismOptions
                                {
                                    TypeDiscriminatorPropertyName = "NodeTypeDiscriminator",
                                    IgnoreUnrecognizedTypeDiscriminators = false,
                                    DerivedTypes =
                                    {
                                        new JsonDerivedType(typeof(BinaryNode), "BinaryNode"),
                                        new JsonDerivedType(typeof(ConstantNode), "ConstantNode"),
                                        new JsonDerivedType(typeof(IfThenElseNode), "ConditionalNode"),
                                        new JsonDerivedType(typeof(ListNode), "ListNode"),
                                        new JsonDerivedType(typeof(PeriodNode), "PeriodNode"),
                                        new JsonDerivedType(typeof(TableNode), "TableNode"),
                                        new JsonDerivedType(typeof(UnaryNode), "UnaryNode"),
                                        new JsonDerivedType(typeof(ValueListNode), "ValueListNode"),
                                        new JsonDerivedType(typeof(VariableNode), "VariableNode"),
                                    },
                                };
                            }
                        }
                    }
                },
                Converters = { new ObjectToValueConverter() }
            };
        }
    }
}
