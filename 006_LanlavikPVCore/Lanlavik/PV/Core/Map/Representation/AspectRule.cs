using System;
using System.Drawing;
using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>Rule for map aspects: random aspects, the widths and sizes an aspect may take and their checks.</summary>
    public class AspectRule
    {
        /// <summary>The widest line of a line aspect.</summary>
        public const int MaxLineWidth = 10;

        /// <summary>The widest outline of a surface aspect.</summary>
        public const int MaxSurfaceLineWidth = 10;

        /// <summary>The largest point of a point aspect.</summary>
        public const int MaxPointSize = 20;

        /// <summary>The function whose right the object-kind legends give their aspects (the representations' function).</summary>
        public const string LegendObjectKindRightCode = "20";

        /// <summary>A line aspect's width lies from 1 to <see cref="MaxLineWidth"/>.</summary>
        public void CheckAspectLine(AspectLine aspectLine, BusinessResult businessResult)
        {
            CheckRange(aspectLine, nameof(AspectLine.LineWidth), aspectLine.LineWidth, MaxLineWidth, "Core.Map.Representation.Message.LineWidthOutOfRange", businessResult);
        }

        /// <summary>A point aspect's size lies from 1 to <see cref="MaxPointSize"/>.</summary>
        public void CheckAspectPoint(AspectPoint aspectPoint, BusinessResult businessResult)
        {
            CheckRange(aspectPoint, nameof(AspectPoint.Size), aspectPoint.Size, MaxPointSize, "Core.Map.Representation.Message.PointSizeOutOfRange", businessResult);
        }

        /// <summary>A surface aspect's outline width lies from 1 to <see cref="MaxSurfaceLineWidth"/>.</summary>
        public void CheckAspectSurface(AspectSurface aspectSurface, BusinessResult businessResult)
        {
            CheckRange(aspectSurface, nameof(AspectSurface.LineWidth), aspectSurface.LineWidth, MaxSurfaceLineWidth, "Core.Map.Representation.Message.LineWidthOutOfRange", businessResult);
        }

        private static void CheckRange(object entity, string propertyName, double value, int maximum, string messageKey, BusinessResult businessResult)
        {
            if (value < 1 || value > maximum)
                businessResult.EntitiesRef[entity].PropertiesRef[propertyName].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, messageKey);
        }

        /// <summary>
        /// An aspect with random colours, drawn from a random generator seeded by <paramref name="seed"/>
        /// (the same seed gives the same colours); its surface, line or point part by the geometry type.
        /// </summary>
        public static Aspect GetRandomAspect(Guid seed, GeometryType geometryType)
        {
            Random random = new Random(seed.GetHashCode());
            Aspect aspect = new Aspect { Id = Guid.NewGuid() };
            switch (geometryType)
            {
                case GeometryType.Point:
                    aspect.AspectPoint = new AspectPoint { Id = Guid.NewGuid(), Color = RandomColor(random), Size = 1 };
                    break;
                case GeometryType.Line:
                case GeometryType.LineString:
                case GeometryType.Polyline:
                    aspect.AspectLine = new AspectLine { Id = Guid.NewGuid(), LineColor = RandomColor(random), BackgroundColor = RandomColor(random), LineWidth = 1 };
                    break;
                default:
                    aspect.AspectSurface = new AspectSurface { Id = Guid.NewGuid(), FillColor = RandomColor(random), PatternColor = RandomColor(random), LineColor = RandomColor(random), LineWidth = 1 };
                    break;
            }
            return aspect;
        }

        /// <summary>
        /// Completes an aspect with the parts named (point, line, surface) that it lacks, each with random colours seeded
        /// by the aspect's id, as <see cref="GetRandomAspect"/> gives them; the parts it has stay as they are.
        /// </summary>
        public static void CompleteAspect(Aspect aspect, AspectType parts, AspectType otherParts)
        {
            AspectType wanted = parts | otherParts;
            if (wanted.HasFlag(AspectType.Surface))
                aspect.AspectSurface ??= GetRandomAspect(aspect.Id, GeometryType.Polygon).AspectSurface;
            if (wanted.HasFlag(AspectType.Line))
                aspect.AspectLine ??= GetRandomAspect(aspect.Id, GeometryType.Line).AspectLine;
            if (wanted.HasFlag(AspectType.Point))
                aspect.AspectPoint ??= GetRandomAspect(aspect.Id, GeometryType.Point).AspectPoint;
        }

        /// <summary>Gives each object business kind a random aspect by its geometry type, seeded by its id.</summary>
        public static void GenerateVectorRemoteAspects(ObjectBusinessKindCollection objectBusinessKinds)
        {
            foreach (ObjectBusinessKind objectBusinessKind in objectBusinessKinds)
            {
                objectBusinessKind.Aspect = GetRandomAspect(objectBusinessKind.Id, objectBusinessKind.GeometryType);
            }
        }

        private static Color RandomColor(Random random)
        {
            return Color.FromArgb(random.Next(256), random.Next(256), random.Next(256));
        }
    }
}
