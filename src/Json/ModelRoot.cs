/*
 * Serializable model list in which each Model pairs an id and name with a mount angle.
 */
using System;
using System.Collections.Generic;

namespace OBSCURAS.Json
{
    [System.Serializable]
    public class ModelRoot
    {
        public List<Model> Model { get; set; } = new List<Model>();
    }
    [System.Serializable]
    public class Model
    {
        public int ModelID { get; set; }
        public string ModelName { get; set; }

        public double MountAngle { get; set; }

        /// <summary>
        /// Returns MountAngle unchanged, with no conversion.
        /// </summary>
        public double RotationAngle()
        {
            return MountAngle;
        }
    }

}
