// Stand-in for the maker's framework class Lanlavik.Data.BusinessResult: collects the violations of a business call.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using Lanlavik.Data.Internal;

namespace Lanlavik.Data
{
    public class BusinessResult : IBusinessResult
    {
        /// <summary>Violations on the result itself.</summary>
        public BusinessViolationCollection Violations { get; set; } = new BusinessViolationCollection();

        /// <summary>Violations set on entities and their properties.</summary>
        public EntityRefCollection EntitiesRef { get; } = new EntityRefCollection();

        /// <summary>The violations of the result, of its entities and of their properties.</summary>
        public BusinessViolationCollection AllViolations()
        {
            return new BusinessViolationCollection(Violations.Concat(EntitiesRef.SelectMany(e => e.AllViolations())));
        }

        /// <summary>All the violations of one error kind.</summary>
        public BusinessViolationCollection AllViolations(int errorKind)
        {
            return new BusinessViolationCollection(AllViolations().Where(v => v.ErrorKind == errorKind));
        }

        /// <summary>All the violations but those of one error kind.</summary>
        public BusinessViolationCollection AllViolationsExcept(int errorKind)
        {
            return new BusinessViolationCollection(AllViolations().Where(v => v.ErrorKind != errorKind));
        }

        /// <summary>All the violations but those of the error kinds given.</summary>
        public BusinessViolationCollection AllViolationsExcept(IEnumerable<int> errorKinds)
        {
            var kinds = new HashSet<int>(errorKinds ?? Enumerable.Empty<int>());
            return new BusinessViolationCollection(AllViolations().Where(v => !kinds.Contains(v.ErrorKind)));
        }

        public BusinessViolationCollection AllErrors() => AllViolations().Errors();

        public BusinessViolationCollection AllWarnings() => AllViolations().Warnings();

        public bool IsSuccess => !AllViolations().Errors().Any();

        public bool HasViolations() => AllViolations().Count > 0;

        /// <summary>Removes the violations of the level given, from the result and from its entities and their properties at every depth.</summary>
        public void CleanBusinessResultViolations(BusinessViolationLevel level)
        {
            RemoveLevel(Violations, level);
            CleanEntities(EntitiesRef, level);
        }

        private static void CleanEntities(EntityRefCollection entities, BusinessViolationLevel level)
        {
            foreach (EntityRef entity in entities)
            {
                RemoveLevel(entity.Violations, level);
                foreach (PropertyRef property in entity.PropertiesRef)
                {
                    if (property.Violations != null)
                        RemoveLevel(property.Violations, level);
                    CleanEntities(property.EntityChildRef, level);
                }
            }
        }

        private static void RemoveLevel(BusinessViolationCollection violations, BusinessViolationLevel level)
        {
            foreach (BusinessViolation violation in violations.Where(item => item.Level == level).ToList())
                violations.Remove(violation);
        }

        /// <summary>True when the result holds a violation of that error kind.</summary>
        public bool HasViolations(int errorKind) => AllViolations(errorKind).Count > 0;

        /// <summary>True when a violation of that level is held (on the result or its entities).</summary>
        public bool HasViolations(BusinessViolationLevel level) => AllViolations().Any(violation => violation.Level == level);

        /// <summary>Adds an error with no message of its own (its error kind tells it).</summary>
        public void AddError(int code) => Violations.Add(code);

        public void AddError(int code, string message) => Violations.Add(code, BusinessViolationLevel.Error, message);

        /// <summary>Adds an error whose message is looked up in the given resources.</summary>
        public void AddError(int code, Internal.ResourceTypes resourceType, string message) => Violations.Add(code, BusinessViolationLevel.Error, resourceType, message);

        /// <summary>Adds a warning; <paramref name="args"/> fill the {0}, {1}... of the message.</summary>
        public BusinessViolation AddWarning(int code, string message, params string[] args)
            => Violations.Add(code, BusinessViolationLevel.Warning, args is { Length: > 0 } ? string.Format(message, args) : message);

        /// <summary>Adds a warning of the error kinds of <typeparamref name="TErrorKinds"/> (the class holding the code), as the overload above.</summary>
        public BusinessViolation AddWarning<TErrorKinds>(int code, string message, params string[] args) => AddWarning(code, message, args);

        /// <summary>Runs the next step only while the result holds no error, and merges what it returns; the result itself is returned.</summary>
        public BusinessResult ContinueIfSuccess(Func<BusinessResult> next)
        {
            if (next == null)
                throw new ArgumentNullException(nameof(next));
            if (IsSuccess)
                Merge(next());
            return this;
        }

        public BusinessResult Merge(BusinessResult other)
        {
            if (other != null && !ReferenceEquals(other, this))
            {
                Violations.AddRange(other.Violations);
                foreach (EntityRef entityRef in other.EntitiesRef)
                {
                    EntityRef target = EntitiesRef[entityRef.Entity];
                    target.Violations.AddRange(entityRef.Violations);
                    foreach (PropertyRef propertyRef in entityRef.PropertiesRef)
                    {
                        PropertyRef targetProperty = target.PropertiesRef[propertyRef.PropertyName];
                        targetProperty.Violations.AddRange(propertyRef.Violations);
                        targetProperty.EntityChildRef.AddRange(propertyRef.EntityChildRef);
                    }
                }
            }

            return this;
        }

        public void Clear()
        {
            Violations.Clear();
            EntitiesRef.Clear();
        }

        public string GetAllViolationMessages() => string.Join(System.Environment.NewLine, AllViolations().Select(v => v.Message));

        /// <summary>
        /// Adds an error on the property named by <paramref name="propertyExpression"/> (e.g. <c>() => entity.Quantity</c>),
        /// set on the entity that holds it; a member with no owning entity puts the error on the result itself.
        /// <paramref name="args"/> are kept with the violation to fill the message's {0}, {1}... when it is shown.
        /// </summary>
        public BusinessViolation AddError<T>(Expression<Func<T>> propertyExpression, int errorKind, string resourceIdMessage, params object[] args)
        {
            BusinessViolationCollection violations = Violations;
            if (propertyExpression.Body is MemberExpression memberExpression && memberExpression.Expression != null)
            {
                object entity = Expression.Lambda(memberExpression.Expression).Compile().DynamicInvoke();
                if (entity != null)
                    violations = EntitiesRef[entity].PropertiesRef[memberExpression.Member.Name].Violations;
            }

            BusinessViolation violation = violations.Add(errorKind, BusinessViolationLevel.Error, resourceIdMessage);
            violation.MessageArgs = args ?? Array.Empty<object>();
            return violation;
        }

        /// <summary>
        /// Adds a warning on what <paramref name="member"/> names: a variable holding an entity (<c>() => entity</c>) puts it on
        /// that entity, a property (<c>() => entity.Quantity</c>) on that property of its entity, anything else on the result.
        /// </summary>
        public BusinessViolation AddWarning<T>(Expression<Func<T>> member, int errorKind, string message, params object[] args)
        {
            BusinessViolationCollection violations = Violations;
            if (member.Body is MemberExpression memberExpression)
            {
                if (memberExpression.Expression is ConstantExpression)
                {
                    object entity = member.Compile()();
                    if (entity != null)
                        violations = EntitiesRef[entity].Violations;
                }
                else if (memberExpression.Expression != null)
                {
                    object entity = Expression.Lambda(memberExpression.Expression).Compile().DynamicInvoke();
                    if (entity != null)
                        violations = EntitiesRef[entity].PropertiesRef[memberExpression.Member.Name].Violations;
                }
            }

            BusinessViolation violation = violations.Add(errorKind, BusinessViolationLevel.Warning, message);
            violation.MessageArgs = args ?? Array.Empty<object>();
            return violation;
        }

        /// <summary>Adds a warning of that kind and message on what <paramref name="expression"/> names (the overload above,
        /// its arguments named definitionID, message and expression by the plot screen).</summary>
        public BusinessViolation AddWarning<T>(int definitionID, string message, Expression<Func<T>> expression)
        {
            return AddWarning(expression, definitionID, message);
        }

        /// <summary>
        /// The values of that key (an id of the entity, "Id") of the entities that hold a violation of that error kind
        /// (on themselves, their properties or their child entities).
        /// </summary>
        public IEnumerable<Guid> GetViolationEntityIds(int errorKind, string keyName)
        {
            return EntitiesRef.Where(entityRef => entityRef.AllViolations().Any(violation => violation.ErrorKind == errorKind)
                                                  && entityRef.IdEntity.TryGetValue(keyName, out object id) && id is Guid)
                              .Select(entityRef => (Guid)entityRef.IdEntity[keyName])
                              .Distinct()
                              .ToList();
        }

        /// <summary>Takes the violations of that error kind off the entities of the result (their properties and child entities too).</summary>
        public void RemoveEntityViolations(int errorKind)
        {
            foreach (EntityRef entityRef in EntitiesRef)
                entityRef.RemoveViolations(errorKind);
        }

        /// <summary>Adds a warning with no message on what <paramref name="member"/> names (see the overload above).</summary>
        public BusinessViolation AddWarning<T>(Expression<Func<T>> member, int errorKind)
        {
            return AddWarning(member, errorKind, null);
        }

        /// <summary>The most severe level of all the violations of the result; None when it has none.</summary>
        public BusinessViolationLevel GlobalLevel
        {
            get
            {
                var levels = AllViolations().Select(v => v.Level).ToList();
                return levels.Count == 0 ? BusinessViolationLevel.None : levels.OrderByDescending(Severity).First();
            }
        }

        /// <summary>Severity order of the levels, highest first: fatal and technical errors, blocking, errors, input to change, warnings.</summary>
        private static int Severity(BusinessViolationLevel level)
        {
            switch (level)
            {
                case BusinessViolationLevel.Fatal: return 7;
                case BusinessViolationLevel.TechnicalError: return 6;
                case BusinessViolationLevel.Blocking: return 5;
                case BusinessViolationLevel.Error:
                case BusinessViolationLevel.ERROR:
                case BusinessViolationLevel.MustCorrect: return 4;
                case BusinessViolationLevel.ModifyInput: return 3;
                case BusinessViolationLevel.Standard: return 2;
                case BusinessViolationLevel.Warning: return 1;
                default: return 0;
            }
        }

        /// <summary>Removes the violations of one kind, on the result and on its entities and their properties.</summary>
        public void Clear(int errorKind)
        {
            Violations.RemoveAll(v => v.ErrorKind == errorKind);
            foreach (EntityRef entityRef in EntitiesRef)
            {
                entityRef.Violations.RemoveAll(v => v.ErrorKind == errorKind);
                foreach (PropertyRef propertyRef in entityRef.PropertiesRef)
                    propertyRef.Violations.RemoveAll(v => v.ErrorKind == errorKind);
            }
        }
    }
}
