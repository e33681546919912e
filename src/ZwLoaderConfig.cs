using CommonServiceLocator;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using ZwStart.CAD;

namespace ZwStart
{
    public class ZwLoaderConfig
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Icon { get; set; }
        public string Splash { get; set; }
        public string DefaultProfile { get; set; }

        public string UserDataCache { get; set; }
        public string SupportDir { get; set; }

        public string TemplateFile { get; set; }

        /// <summary>
        /// min condition to match apply this item
        /// </summary>
        [JsonConverter(typeof(ConditionsConverter))]
        public Condition[] Conditions { get; set; }

        public List<RegSetting> RegValues { get; set; }

        /// <summary>
        /// Every condition must hold, so a config with no or an empty Conditions matches any CAD.
        /// </summary>
        public bool Valid(ICad cad)
        {
            return Conditions == null || Conditions.All(c => c.Valid(cad));
        }
    }
}
