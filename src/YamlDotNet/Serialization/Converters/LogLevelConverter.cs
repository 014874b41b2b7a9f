/*
 * Lets YamlDotNet read and write log4net Level values as plain names. Reading matches the name
 * case-insensitively against Level's public static fields and falls back to Warn. Writing emits
 * the lowercase level name.
 */
using System;
using System.Reflection;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.TypeInspectors;
using log4net.Core;

namespace YamlDotNet.Serialization.Converters
{
    public class LogLevelConverter : IYamlTypeConverter
    {
        public bool Accepts( Type type )
        {
            return type == typeof( Level );
        }

        public object ReadYaml( IParser parser, Type type )
        {
            var scalar = (Scalar)parser.Current;
            string value = scalar.Value;
            // Advances the parser past the consumed scalar, as a type converter must before
            // returning.
            parser.MoveNext();

            // Normalizes the case of the name, so "DEBUG" or "debug" become "Debug" to match the
            // static field name. An empty value throws here.
            string name = char.ToUpper( value[0] ) + value.Substring( 1 ).ToLower();

            FieldInfo field = type.GetField( name, BindingFlags.Public | BindingFlags.Static );
            // A name that matches no field, such as "verbose", becomes Level.Warn.
            return field == null ? Level.Warn : field.GetValue( null );
        }

        public void WriteYaml( IEmitter emitter, object value, Type type )
        {
            var level = (Level)value;
            // Writes lowercase names, for example "info", which the reader above maps back to the
            // same level.
            var scalar = new Scalar( level.Name.ToLower() );
            emitter.Emit( scalar );
        }
    }
}
