/*
 * Reflection utilities that work on public properties addressed by dotted paths such as
 * "Address.City". GetValue and GetPropertyInfo walk a path one segment at a time. SetValue walks
 * it the same way and creates missing intermediate objects through their parameterless
 * constructors. GetProperties flattens a type into such paths, which MergeEntities reads from each
 * source entity and writes into the matching destination entity. A second group finds tests: it
 * loads the PV*.dll files beside the executing assembly, keeps those whose name contains "Test",
 * and picks types and methods by the short name of their attributes.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Lanlavik.PV.Common
{
    public static class ReflectionHelper
    {
        #region Methods

        /// <summary>
        /// Returns the named property's current value. If that value is null, the property is first
        /// filled with a new instance made by the property type's parameterless constructor. The
        /// property must exist, because a missing name gives a null PropertyInfo that is used at
        /// once. For a Nullable&lt;T&gt; property, CreateInstance yields null, so nothing is
        /// assigned.
        /// </summary>
        public static BusinessResult<object> CreateChildEntity(object entity, string subEntityName)
        {
            BusinessResult<object> rst = new BusinessResult<object>();

            PropertyInfo propertyInfo = entity.GetType().GetProperty(subEntityName);
            object oValue = propertyInfo.GetValue(entity, null);
            if (oValue == null)
            {
                oValue = Activator.CreateInstance(propertyInfo.PropertyType);
                if (oValue != null)
                {
                    propertyInfo.SetValue(entity, oValue, null);
                }
            }
            rst.Value = oValue;

            return rst;
        }

        /// <summary>
        /// Names starting with "Common" or "Core" are treated as relative to the "Lanlavik.PV."
        /// namespace.
        /// </summary>
        public static object CreateInstance(string typeName)
        {
            object objAction = null;

            // The prefix check is ordinal and case-sensitive. "Common.Foo" becomes
            // "Lanlavik.PV.Common.Foo", while "common.Foo" is searched as given.
            if (typeName.StartsWith("Common", StringComparison.Ordinal) || typeName.StartsWith("Core", StringComparison.Ordinal))
            {
                typeName = "Lanlavik.PV." + typeName;
            }

            // Every type in every loaded assembly is compared with both its simple name and its
            // full name. The search never stops early: each match is instantiated, and the
            // instance from the last match is returned, or null if nothing matched.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (typeName == type.Name || typeName == type.FullName)
                    {
                        objAction = Activator.CreateInstance(type);
                    }
                }
            }

            return objAction;
        }

        public static object CreateInstance(Type type)
        {
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Returns all PV assemblies
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Assembly> GetPVAssemblies()
        {
            string currDir = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName;
            // Select is deferred, so the files are listed and loaded with LoadFrom only when the
            // result is enumerated, and again on each further enumeration.
            return new DirectoryInfo(currDir).EnumerateFiles("PV*.dll").Select(item => Assembly.LoadFrom(item.FullName));
        }

		/// <summary>
        /// Returns all test assemblies
        /// </summary>
        /// <returns></returns>
        public static List<Assembly> GetTestAssemblies()
        {
            List<Assembly> testAssemblies = new List<Assembly>();

            foreach (Assembly assembly in GetPVAssemblies())
            {
                // This is a case-sensitive substring test on the simple assembly name, so both
                // "PV.Core.Tests" and "PVTestData" are kept.
                if (assembly.GetName().Name.Contains("Test"))
                {
                    testAssemblies.Add(assembly);
                }
            }
            return testAssemblies;
        }

		/// <summary>
        /// Returns all test class types
        /// </summary>
        /// <returns></returns>
        public static List<Type> GetTestClassTypes()
        {
            List<Type> testClassTypes = new List<Type>();
            IList<CustomAttributeData> customAttributes;
            foreach (Assembly testAssembly in GetTestAssemblies())
            {
                Trace.WriteLine("Assembly de test : " + testAssembly.FullName);
                try
                {
                    // If GetTypes throws ReflectionTypeLoadException, the catch below only traces
                    // it, and that assembly adds no test classes.
                    foreach (Type type in testAssembly.GetTypes())
                    {
                        customAttributes = type.GetCustomAttributesData();
                        if (customAttributes != null)
                        {
                            // Matching on the short type name accepts any attribute class called
                            // TestClassAttribute, whatever its namespace. Reading attribute data
                            // does not instantiate the attributes.
                            if (customAttributes.Any(item => item.AttributeType.Name == "TestClassAttribute"))
                            {
                                testClassTypes.Add(type);
                            }
                        }
                    }
                }
                catch (ReflectionTypeLoadException rtle)
                {
                    Trace.WriteLine(rtle.Message);
                    Trace.WriteLine(rtle.Types.ToString());
                }
            }

            return testClassTypes;
        }

		/// <summary>
        /// Returns all test methods of specific test classes
        /// </summary>
        /// <param name="testClassNames"></param>
        /// <returns></returns>
        public static List<MethodInfo> GetTestClassMethodes(List<string> testClassNames)
        {
            // A null name list means every test class. An empty list gives no classes and so no
            // methods. Names are compared with the simple Type.Name, so same-named classes in
            // different namespaces are all taken. The methods come back sorted by name.
            List<MethodInfo> testMethodes;
            List<Type> testClassTypes = null;

            if (testClassNames != null)
            {
                testClassTypes = GetTestClassTypes().Where(item => testClassNames.Contains(item.Name)).ToList();
            }

            testMethodes = GetTestClassMethodes(testClassTypes);
            if (testMethodes != null)
            {
                testMethodes = testMethodes.OrderBy(item => item.Name).ToList();
            }

            return testMethodes;
        }

        /// <summary>
        /// Returns all test methods of specific test class types
        /// </summary>
        /// <param name="testClassTypes"></param>
        /// <returns></returns>
        public static List<MethodInfo> GetTestClassMethodes(List<Type> testClassTypes)
        {
            // GetMethods with no flags returns public instance and static methods, including
            // inherited ones, so public test methods declared on a base class are included.
            IList<CustomAttributeData> customAttributes;
            List<MethodInfo> testMethodes = new List<MethodInfo>();

            // If no class filter...
            if (testClassTypes == null)
            {
                // ...get all test classes
                testClassTypes = GetTestClassTypes();
            }

            foreach (Type type in testClassTypes)
            {
                foreach (MethodInfo method in type.GetMethods())
                {
                    customAttributes = method.GetCustomAttributesData();
                    if (customAttributes != null)
                    {
                        if (customAttributes.Any(item => item.AttributeType.Name == "TestMethodAttribute"))
                        {
                            testMethodes.Add(method);
                        }
                    }
                }
            }

            return testMethodes;
        }

        /// <summary>
        /// Walks the path recursively. For "Address.City" it reads Address, creates and assigns a
        /// new instance if that is null, then calls itself on that object with "City". It returns
        /// true only when the last segment names a writable property. A missing segment, a null
        /// entity or a null created object gives false, and any objects created along the way stay
        /// assigned. The value is not converted, so a value of the wrong type makes
        /// PropertyInfo.SetValue throw.
        /// </summary>
        public static bool SetValue(object entity, string propertyName, object value)
        {
            bool flag = false;

            if (entity != null)
            {
                string[] splittedPropertyName = propertyName.Split('.');

                string firstPropertyName = splittedPropertyName[0];
                PropertyInfo property = entity.GetType().GetProperty(firstPropertyName);
                if (property != null)
                {
                    // Si le champ a modifier est un scalaire
                    if (splittedPropertyName.Count() == 1)
                    {
                        if (property.CanWrite)
                        {
                            flag = true;
                            property.SetValue(entity, value);
                        }
                    }
                    else
                    {
                        // Si il s'agit d'un sous objet, on le memorise puis
                        // on appel recursivement cette fonction afin de parvenir au scalaire
                        Type type = property.PropertyType;
                        object subEntity = property.GetValue(entity, null);

                        // Si le sous-objet n'a pas ete initialise auparavant
                        if (subEntity == null)
                        {
                            subEntity = Activator.CreateInstance(property.PropertyType);
                            if (subEntity != null)
                            {
                                property.SetValue(entity, subEntity, null);
                            }
                        }
                        // Taking the substring after the first dot keeps the rest of the path, so
                        // "A.B.C" recurses with "B.C".
                        flag = SetValue(subEntity, propertyName.Substring(propertyName.IndexOf('.') + 1), value);
                    }
                }
            }

            return flag;
        }

        /// <summary>
        /// Retourne la valeur de la propriété indiqué de l'objet
        /// </summary>
        /// <param name="entity">Objet</param>
        /// <param name="propertyName">Nom de la propriété de l'objet auquel on désire la valeur</param>
        /// <returns>Retourne la valeur de l'objet, Null si la propriété souhaitée n'existe pas</returns>
        public static object GetValue(object entity, string propertyName)
        {
            // Returns null in any of these cases: the entity is null, the path is empty, a segment
            // names no property of the runtime type, or an intermediate value is null. A null
            // result therefore cannot tell a missing property apart from a null value. For
            // "Address.City" with a null Address, the recursive call gets a null entity and
            // returns null.
            object oPropertyValue = null;
            PropertyInfo propertyInfo;

            if (!StringHelper.IsNullOrEmpty(propertyName) && entity != null)
            {
                string[] splittedFieldName = propertyName.Split('.');
                propertyInfo = entity.GetType().GetProperty(splittedFieldName[0]);
                if (propertyInfo != null)
                {
                    oPropertyValue = propertyInfo.GetValue(entity);

                    if (splittedFieldName.Count() > 1)
                    {
                        oPropertyValue = GetValue(oPropertyValue, propertyName.Substring(propertyName.IndexOf('.') + 1));
                    }
                }
            }

            return oPropertyValue;
        }

        /// <summary>
        /// Each segment is resolved on the runtime type of the actual intermediate value, not on
        /// the declared property type, so a path can reach properties of a subclass held in a
        /// base-typed property. A null intermediate value gives a null result.
        /// </summary>
        public static PropertyInfo GetPropertyInfo<TEntity>(TEntity entity, string propertyName)
        {
            PropertyInfo pInfo = null;

            if (!StringHelper.IsNullOrEmpty(propertyName) && entity != null)
            {
                string[] splittedFieldName = propertyName.Split('.');
                pInfo = entity.GetType().GetProperty(splittedFieldName[0]);
                if (pInfo != null)
                {
                    // Si la propriété appartient à une sous classe
                    if (splittedFieldName.Count() > 1)
                    {
                        pInfo = GetPropertyInfo(pInfo.GetValue(entity), propertyName.Substring(propertyName.IndexOf('.') + 1));
                    }
                }
            }

            return pInfo;
        }

        /// <summary>
        /// Creates a new TEntity and copies, by name, each of its public properties from entityBase
        /// whenever the value read there is non-null. Properties with no counterpart keep their
        /// defaults. Read-only targets are skipped because SetValue returns false. Each copied
        /// value is read twice.
        /// </summary>
        public static TEntity GetEntity<TEntityBase, TEntity>(TEntityBase entityBase) where TEntityBase : class where TEntity : class, new()
        {
            string propertyName;
            TEntity entity = new TEntity();

            foreach (PropertyInfo pInfo in typeof(TEntity).GetProperties())
            {
                propertyName = pInfo.Name;
                if (ReflectionHelper.GetValue(entityBase, propertyName) != null)
                {
                    ReflectionHelper.SetValue(entity, propertyName, ReflectionHelper.GetValue(entityBase, propertyName));
                }
            }

            return entity;
        }

		/// <summary>
        /// Merge les sourceEntities dans entities 
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <typeparam name="TSourceEntity"></typeparam>
        /// <param name="entities">Entitées de destination</param>
        /// <param name="sourceEntities">Entitées source</param>
        /// <param name="comparator">Comparateur (de type &lt;entity, sourceEntity&gt;).</param>
        public static void MergeEntities<TEntity, TSourceEntity>(List<TEntity> entities, List<TSourceEntity> sourceEntities, Func<TEntity, TSourceEntity, bool> comparator)
            where TEntity : class
            where TSourceEntity : class
        {
            MergeEntities(entities, sourceEntities, comparator, null);
        }

        /// <summary>
        /// For each source entity, the first destination entity accepted by the comparator receives
        /// its values. Source entities with no match are ignored, so the destination list never
        /// grows. Values go through SetValue, so nested objects are created on the destination as
        /// needed. Only non-null values are copied, so a null source value never clears a
        /// destination value.
        /// </summary>
        public static void MergeEntities<TEntity, TSourceEntity>(List<TEntity> entities, List<TSourceEntity> sourceEntities, Func<TEntity, TSourceEntity, bool> comparator, List<string> sourceEntityTransferedProperties)
            where TEntity : class
            where TSourceEntity : class
        {
            ParameterHelper.CheckNullParameter(entities, "entities");
            ParameterHelper.CheckNullParameter(sourceEntities, "sourceEntities");

            object fieldValue;
            TEntity currentEntity;
            List<string> propertiesList;

            var sourceEntityType = typeof(TSourceEntity);
            foreach (TSourceEntity sourceEntity in sourceEntities)
            {
                currentEntity = entities.FirstOrDefault(item => comparator(item, sourceEntity));
                // On compare les composantes source et cible (ne peut pas y avoir de trou)
                if (currentEntity != null)
                {
                    // Choix des propriétés à tranférer
                    // S'il n'est pas fourni, on charge la liste des propriétés de la source
                    if (sourceEntityTransferedProperties == null)
                    {
                        // The list comes from the declared type TSourceEntity, so properties that
                        // exist only on a runtime subclass are not transferred. The list is
                        // rebuilt for each matched entity.
                        propertiesList = GetProperties(sourceEntityType);

                        // Pas de transfert d'entité dans un entité
                        propertiesList.RemoveAll(item => item.Contains("Item."));
                    }
                    else
                    {
                        // A list supplied by the caller is used as given and is not filtered for
                        // "Item.".
                        propertiesList = sourceEntityTransferedProperties;
                    }

                    // Parcours des propriétés à transferer
                    foreach (string propertyName in propertiesList)
                    {
                        fieldValue = GetValue(sourceEntity, propertyName);
                        PropertyInfo propertyInfo = GetPropertyInfo(sourceEntity, propertyName);

                        if (fieldValue != null)
                        {
                            SetValue(currentEntity, propertyName, fieldValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Value types and string are leaves. Every other class-typed property is expanded into its
        /// own paths: Id plus Address(Street, City) gives "Id", "Address.Street" and
        /// "Address.City". Expansion has no depth limit, so it ends only if class-typed properties
        /// never lead back to a type that is already being expanded. Indexers appear as properties
        /// named Item.
        /// </summary>
        public static List<string> GetProperties(Type type)
        {
            List<string> propertiesList = new List<string>();

            foreach (PropertyInfo pInfo in type.GetProperties())
            {
                // Si c'est un POCO...
                if (pInfo.PropertyType.IsClass == false || pInfo.PropertyType == typeof(string))
                {
                    propertiesList.Add(pInfo.Name);
                }
                else
                {
                    // ...faire un appel récursif avec le type récupéré
                    propertiesList.AddRange(GetProperties(pInfo.PropertyType).Select(item => pInfo.Name + "." + item));
                }

            }

            return propertiesList;
        }
        #endregion
    }
}
