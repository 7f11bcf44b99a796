/*
 * Base rule type that holds the Game reference and offers empty virtual hooks for main-phase begin
 * and end, description arguments and tags. Id comes from the runtime type through
 * RuleFactory.JavaName. RuleNameAttribute attaches a name string to a rule class.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public abstract class Rule
    {
        public Game Game;

        public string Id()
        {
            return RuleFactory.JavaName(GetType());
        }

        public virtual void OnMainBegin(bool isActiveTurn)
        {
        }

        public virtual void OnMainEnd(bool isActiveTurn)
        {
            // do nothing
        }

        public virtual void SetDescArgs(DescBuilder descBuilder)
        {
            // do nothing
        }

        public virtual List<string> Tags()
        {
            return new List<string>();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RuleNameAttribute : Attribute
    {
        public readonly string Name;

        public RuleNameAttribute(string name)
        {
            Name = name;
        }
    }
}
