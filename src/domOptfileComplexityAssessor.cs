/*
 * Scores how complex an option file is by visiting it and filling six weighted criteria: script
 * length, user parameter count, blocks and If condition markers counted everywhere, and blocks and
 * conditions inside commands with id LM. The counts gathered during the walk are copied into their
 * criteria at VisitOptfileEnd. That method then sums quality times weight into OptfileWeight and
 * counts limit breaches, so the result properties mean something only after the end visit.
 */
using System.Collections.Generic;
using Veltelio.Postprocessor.Dom.Optfile;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    /// <summary>
    /// Describes one measured aspect: Quality is the measured count, Weight scales it into the
    /// overall score, and the two limits are thresholds checked with a strict greater-than.
    /// </summary>
    public class domOptfileComplexityCriterion
    {
        // fields
        public eComplexityCriterion Id { get; protected set; }
        public int Quality { get; set; }
        public double Weight { get; protected set; }
        public int Limit { get; protected set; }
        public int CriticalLimit { get; protected set; }
        /// <summary>
        /// The comparison is strictly greater: with CriticalLimit 90, a quality of 90 is not
        /// critical but 91 is.
        /// </summary>
        public bool CriticalLimitExceeded { get { return (this.Quality > CriticalLimit); } }
        public bool LimitExceeded { get { return (this.Quality > Limit); } }

        public domOptfileComplexityCriterion(eComplexityCriterion a_eId, double a_dWeight, int a_iLimit, int a_iCriticalLimit)
        {
            this.Id = a_eId;
            this.Weight = a_dWeight;
            this.Quality = 0;
            this.Limit = a_iLimit;
            this.CriticalLimit = a_iCriticalLimit;
        }
    }

    // ////////////////////////////////////////////////////////////////////////

    public class domOptfileComplexityAssessor : domOptfileVisitor
    {
        public Dictionary<eComplexityCriterion, domOptfileComplexityCriterion> Criterions { get { return m_criterions_map; } }
        public Dictionary<eComplexityCriterion, domOptfileComplexityCriterion> m_criterions_map = new Dictionary<eComplexityCriterion, domOptfileComplexityCriterion>();

        // work fields
        private int m_iUserParamCount;
        private int m_iBlockCount;
        private int m_iConditionsCount;
        private double m_dOptfileWeight;
        private bool m_bCriticalLimitExceeded;
        private int m_iCountOfExceededLimits;

        // constructors
        public domOptfileComplexityAssessor()
            : base()
        {
            Initialize();
        }

        // utils
        private void Initialize()
        {
            // Clearing first keeps the following Add calls from throwing on duplicate keys if the
            // map already holds entries.
            this.Criterions.Clear();

            // Weights bring measures of different sizes to comparable scores: a 30000-character
            // script adds 30000 × 0.001 = 30 to the weight, the same as 30 user parameters at
            // weight 1.
            AddCriterion(eComplexityCriterion.ScriptLength, 0.001, 30000, 40000);
            AddCriterion(eComplexityCriterion.AmountOfUserParameters, 1, 60, 90);
            AddCriterion(eComplexityCriterion.AmountOfBlocksEveryWhere, 0.1, 500, 1000);
            AddCriterion(eComplexityCriterion.AmountOfConditionsEveryWhere, 0.7, 70, 100);
            AddCriterion(eComplexityCriterion.AmountOfBlocksInLinearMove, 0.7, 100, 300);
            AddCriterion(eComplexityCriterion.AmountOfConditionsInLinearMove, 1, 10, 20);
            
            m_iUserParamCount = 0;
            m_iBlockCount = 0;
            m_iConditionsCount=0;
            m_dOptfileWeight = 0;
            m_bCriticalLimitExceeded = false;
            m_iCountOfExceededLimits = 0;
        }

        private void AddCriterion(eComplexityCriterion a_id, double a_weight, int a_iLimit,int a_iCriticalLimit)
        {
            this.Criterions.Add(a_id, new domOptfileComplexityCriterion(a_id, a_weight, a_iLimit, a_iCriticalLimit));
        }

        // get methods
        public double OptfileWeight { get { return m_dOptfileWeight; } }
        public bool CriticalLimitExceeded { get { return m_bCriticalLimitExceeded; } }
        public int NumberOfExceededLimits { get { return m_iCountOfExceededLimits; } }

        // visitors

        public override bool VisitOptfileStart(IOptfileRO a_optfile)
        {
            return base.VisitOptfileStart(a_optfile);
        }

        public override bool VisitScriptStart(IScriptRO a_script)
        {
            // The length is the script text's character count, written directly and replacing any
            // earlier value.
            Criterions[eComplexityCriterion.ScriptLength].Quality = a_script.Text.Length;
            return base.VisitScriptStart(a_script);
        }

        public override bool VisitParameterListStart(IParameterListRO a_list)
        {
            return true;
        }

        public override bool VisitCommandListStart(IOptfileElementMapListRO a_list)
        {
            return true;
        }

        public override bool VisitParameterUserStart(IParameterUserRO a_param)
        {
            m_iUserParamCount++;
            return base.VisitParameterUserStart(a_param);
        }

        public override bool VisitBlockStart(IBlockRO a_block)
        {
            return true;
        }
        public override void VisitBlockConditionMarkerIf(IBlockConditionMarkerIfRO a_item)
        {
            m_iConditionsCount++;
            base.VisitBlockConditionMarkerIf(a_item);
        }
        public override bool VisitCommandGenericStart(ICommandGenericRO a_cmd)
        {
            // Every generic command adds its block count to the overall total, whether or not it
            // is LM.
            m_iBlockCount += a_cmd.Blocks.Count;
            
            // Calculate number of conditions in LM commands
            if (a_cmd.Id == "LM")
            {
                // The LM block count is assigned, not added, so with several LM commands the last
                // one visited sets it, while the condition count below is incremented across all
                // of them.
                Criterions[eComplexityCriterion.AmountOfBlocksInLinearMove].Quality = a_cmd.Blocks.Count;
                foreach (domBlock b in a_cmd.Blocks)
                {
                    // Only blocks that are condition markers and also of the If marker type are
                    // counted, so other marker kinds are ignored.
                    if (b.IsConditionMarker && b is domBlockConditionMarkerIf)
                    {
                        Criterions[eComplexityCriterion.AmountOfConditionsInLinearMove].Quality++;
                    }
                }
            }

            return true;
        }

        public override bool VisitCommandUserStart(ICommandUserRO a_cmd)
        {
            m_iBlockCount += a_cmd.Blocks.Count;
            return true;
        }

       public override bool VisitBlockListStart(IOptfileElementArrayListRO a_blockList)
        {
            return true;
        }

        public override void VisitOptfileEnd(IOptfileRO a_optfile)
        {
            // The three overall counters are copied into their criteria only here, so those
            // criteria show zero until the end visit runs.
            Criterions[eComplexityCriterion.AmountOfUserParameters].Quality = m_iUserParamCount;
            Criterions[eComplexityCriterion.AmountOfBlocksEveryWhere].Quality = m_iBlockCount;
            Criterions[eComplexityCriterion.AmountOfConditionsEveryWhere].Quality = m_iConditionsCount;

            foreach (domOptfileComplexityCriterion c in Criterions.Values)
            {
                // The weight and the exceeded count are added to and not reset, so each end visit
                // adds on top of earlier totals; for example, 600 blocks contribute 600 × 0.1 = 60
                // and exceed limit 500 but not critical limit 1000.
                m_dOptfileWeight += c.Quality * c.Weight;
                if (c.LimitExceeded) m_iCountOfExceededLimits++;
                if (c.CriticalLimitExceeded) m_bCriticalLimitExceeded = true;
            }
            

            base.VisitOptfileEnd(a_optfile);
        }
    }
    
}
