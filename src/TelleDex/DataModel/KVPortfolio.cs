/*
 * Plain data holder naming a portfolio with an asset class and a list of instrument symbols;
 * Symbols stays null until set.
 */
using TelleDex.Common;
using System.Collections.Generic;
using UnityEngine;

namespace TelleDex.DataModel
{
    public class KVPortfolio
    {
        public KVPortfolio()
        {
            
        }

        public string Name { get; set; }
        public AssetClass AssetClass { get; set; }
        public List<string> Symbols { get; set; }
    }
}
