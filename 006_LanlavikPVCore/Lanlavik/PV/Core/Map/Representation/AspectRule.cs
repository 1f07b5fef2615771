using System;
using System.Drawing;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>Rule for map aspects.</summary>
    public static class AspectRule
    {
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
