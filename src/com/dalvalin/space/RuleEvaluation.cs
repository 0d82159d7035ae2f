/*
 * Decides whether a room's furniture satisfies challenge rules and scores items against them. A
 * rule is a list of parameters plus an expression. Each parameter picks an evaluator from
 * `evaluators` that tests one field of a FurnitureData against a long value. CheckParameters
 * passes an item only if every parameter passes. Check then counts the passing items in a room and
 * hands that count and a target to the expression delegate from `expressions`. CheckCount,
 * CheckFurniture and ScoreAll build on these two lookups; all state is the two static tables.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.dalvalin.space
{
    public static class RuleEvaluation
    {
        /// <summary>
        /// Maps each rule expression to the delegate that compares a passing count with a target.
        /// GetExpression indexes this directly, so an enum value missing here makes that lookup
        /// throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<RuleExpression, ExpressionDelegate> expressions = new Dictionary<RuleExpression, ExpressionDelegate>
        {
            { RuleExpression.OrMore, OrMore },
            { RuleExpression.None, None },
            { RuleExpression.All, All }
        };
        
        /// <summary>
        /// Maps each evaluator kind to its comparison. ID kinds test for equality; mask kinds
        /// (Color, Category, Material, Pattern, Style) pass on any shared bit. GetEvaluator throws
        /// for an unmapped kind.
        /// </summary>
        public static Dictionary<RuleEvaluator, EvaluatorDelegate> evaluators = new Dictionary<RuleEvaluator, EvaluatorDelegate>
        {
            { RuleEvaluator.Color, CompareColor },
            { RuleEvaluator.Brand, CompareBrand },
            { RuleEvaluator.Category, CompareCategory },
            { RuleEvaluator.Material, CompareMaterial },
            { RuleEvaluator.Pattern, ComparePattern },
            { RuleEvaluator.ItemID, CompareItemID },
            { RuleEvaluator.GroupID, CompareGroupID },
            { RuleEvaluator.Style, CompareStyle }
        };
        
        /// <summary>
        /// Check if a room's furniture match a rule.
        /// This should be called on the room to check the entire collection of furniture.
        /// This function iterates the furniture to check their parameters.
        /// </summary>
        /// <returns><c>true</c>, if expression with rule was met, <c>false</c> otherwise.</returns>
        /// <param name="roomdata">Roomdata.</param>
        /// <param name="rule">Rule.</param>
        public static bool Check( RoomData roomdata, RuleData rule, bool includePreviews = false )
        {
            // The expression is resolved before any counting, so an unmapped expression throws
            // even when the room is empty.
            ExpressionDelegate ruleExpression = GetExpression( rule.expression );
            
            int currentValues = 0;
            int targetValue = rule.count_i;
            
            List<FurnitureData> furniture = new List<FurnitureData>();
            List<ObjectSpawnerBehavior> spawners = new List<ObjectSpawnerBehavior>();

            // Starts with every bit set (-1), so ANDing in each Category parameter leaves the bits
            // common to all of them. With no Category parameter it stays all bits.
            long category = -1;

            // With previews, every spawner is read along with the data it currently shows. Without
            // them, only the placed items recorded in roomdata.Items are read.
            if( includePreviews )
            {
                spawners = roomdata.Spawners;
            }
            else
            {
                spawners = roomdata.Items.Keys.ToList();
            }

            foreach( RuleParameter rp in rule.Parameters )
            {
                if( rp.Evaluator == RuleEvaluator.Category )
                {
                    category &= rp.Value;
                }
            }

            foreach( ObjectSpawnerBehavior spawn in spawners )
            {
                if( spawn.IsValidForRules() )
                {
                    FurnitureData data = includePreviews ? spawn.FurnitureData : roomdata.Items[ spawn ];

                    if( data != null )
                    {
                        furniture.Add( data );
                    }
                }
            }

            // For None, a room with no furniture in the rule's category fails outright. Without
            // this, an empty room would pass, because zero matches satisfies None.
            if( rule.expression == RuleExpression.None && furniture.Count( item => ItemManager.CompareCategory( item.categoryMask, category ) ) == 0 )
            {
                return false;
            }

            for( int i = 0; i < furniture.Count; i++ )
            {
                if( CheckParameters( furniture[ i ], rule ) )
                {
                    currentValues++;
                }
            }

            // For All, the target becomes the number of valid items. The extra currentValues > 0
            // check makes a room with no valid furniture fail, since 0 == 0 would otherwise pass.
            // Example: 3 items, 3 pass → true; 3 items, 2 pass → false.
            if( rule.expression == RuleExpression.All )
            {
                targetValue = furniture.Count;

                return ruleExpression( currentValues, targetValue ) && currentValues > 0;
            }

            // OrMore compares against the rule's count_i, e.g. count_i 2 with 3 passing items →
            // true. None ignores the target and passes only when nothing matched.
            return ruleExpression( currentValues, targetValue );
        }
        
        /// <summary>
        /// Counts the spawners whose current FurnitureData passes every parameter of the rule. It
        /// always walks roomData.Spawners, so preview data is counted, and the expression is not
        /// applied.
        /// </summary>
        public static int GetCount( RoomData roomData, RuleData ruleData, bool includePreviews = false )
        {   
            int count = 0;

            foreach( ObjectSpawnerBehavior spawn in roomData.Spawners )
            {
                if( spawn.IsValidForRules() && (spawn.FurnitureData != null && CheckParameters( spawn.FurnitureData, ruleData )) )
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the amount of rules that a challenge's rules requirements were met.
        /// </summary>
        /// <returns>The count.</returns>
        /// <param name="roomdata">Roomdata.</param>
        /// <param name="challenge">Challenge.</param>
        /// <param name="includePreviews">If set to <c>true</c> include previews.</param>
        public static int CheckCount( RoomData roomdata, ChallengeData challenge, bool includePreviews = false )
        {
            // A challenge with null Requirements yields 0. Each requirement ID is resolved through
            // ChallengeManager and checked independently.
            int count = 0;

            int length = challenge.Requirements != null ? challenge.Requirements.Length : 0;
            for( int i = 0; i < length; i++ )
            {
                RuleData rule = ChallengeManager.Instance.GetRuleByID( challenge.Requirements[i] );

                if( Check( roomdata, rule, includePreviews ) )
                {
                    count++;
                }
            }

            return count;
        }
        
        /// <summary>
        /// Check if a piece of item data meets a rule.
        /// </summary>
        public static bool CheckFurniture( FurnitureData data, RuleData rule )
        {
            // For None, an item satisfies the rule by failing its parameters, so the result is
            // inverted. Other expressions use the parameter result as is.
            bool result = CheckParameters( data, rule );

            if( rule.expression == RuleExpression.None )
            {
                result = !result;
            }

            return result;
        }

        /// <summary>
        /// Checks all the individual parameters of a furnitureData object to determine if the rule is met
        /// </summary>
        public static bool CheckParameters( FurnitureData data, RuleData rule )
        {
            // For RuleExpression.All to pass, all pieces need to pass.
            // For RuleExpression.OrMore, only some need to pass.
            // For RuleExpression.None, ALL parameters of the furniture must pass.

            foreach( RuleParameter param in rule.Parameters )
            {
                // The first failing parameter returns false, so later parameters are not
                // evaluated. A rule with no parameters passes every item.
                EvaluatorDelegate evaluator = GetEvaluator( param.Evaluator );

                if( !( evaluator( data, param.Value ) ) )
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the parameter evaluation function as a predicate. Only need to pass in the FurnitureData to evaluate.
        /// </summary>
        public static Predicate<FurnitureData> GetParamPredicate( RuleParameter param, bool invert = false )
        {
            // The evaluator is looked up once, when the predicate is built, not on each call.
            // Comparing with !invert returns the raw result when invert is false and its negation
            // when it is true.
            EvaluatorDelegate evaluator = GetEvaluator( param.Evaluator );

            Predicate<FurnitureData> predicate = ( (data) => { return evaluator( data, param.Value ) == !invert; } ) ;
            return predicate;
        }

        /// <summary>
        /// Gets all the Parameter Evaluator functions wrapped as a predicate. Only need to pass in the FurnitureData to evaluate.
        /// </summary>
        public static Predicate<FurnitureData> GetPredicate( RuleData rule )
        {
            // Wraps only CheckParameters, so unlike CheckFurniture a None rule is not inverted
            // here.
            Predicate<FurnitureData> predicate = ( (furniture) => { return CheckParameters( furniture, rule ); });
            return predicate;
        }
        
        /// <summary>
        /// Scores each item by how many rules it passes under CheckFurniture. The item then goes
        /// into the list whose key equals that score. Keys run from 0 to rules.Count. Example:
        /// with 3 rules, an item passing 2 lands under key 2.
        /// </summary>
        public static Dictionary<int, List<FurnitureData>> ScoreAll( List<FurnitureData> items, ChallengeData challengeData )
        {
            // Requirement IDs are resolved in order, and the rule order decides nothing about
            // scores, only their total.
            List<RuleData> rules = new List<RuleData>();
            foreach( int rid in challengeData.Requirements )
            {
                rules.Add( ChallengeManager.Instance.GetRuleByID( rid ) );
            }

            Dictionary<int, List<FurnitureData>> result = new Dictionary<int, List<FurnitureData>>();
            List<List<Tuple<FurnitureData, int>>> buckets = new List<List<Tuple<FurnitureData, int>>>();
            List<List<FurnitureData>> itemBuckets = new List<List<FurnitureData>>();

            // One bucket per possible score, 0 through rules.Count inclusive, so every item fits
            // in exactly one bucket.
            for (int i = 0; i <= rules.Count; i++ )
            {
                buckets.Add( new List<Tuple<FurnitureData, int>>() );
                itemBuckets.Add( new List<FurnitureData>() );
            }

            for (int i = 0; i < items.Count; i++)
            {
                Tuple<FurnitureData, int> scoredFurniture = new Tuple<FurnitureData, int>( items[i], 0 );

                for (int j = 0; j < rules.Count; j++ )
                {
                    bool passed = CheckFurniture( items[i], rules[j] );

                    if( passed )
                    {
                        scoredFurniture.Item2++;
                    }
                }

                // Puts the item into the bucket whose index equals its score. Example: a score of
                // 2 adds it to buckets[2].
                for( int pointer = 0; pointer < buckets.Count; pointer++ )
                {
                    if( scoredFurniture.Item2 == pointer )
                    {
                        buckets[ pointer ].Add( scoredFurniture );
                    }
                }
            }
            Debug.LogError( "REQUIREMENTS COUNT : " + buckets.Count );
            // Copies each scored bucket's items into a plain list and stores it under its score.
            // Empty buckets are kept as empty lists, so every key from 0 to rules.Count is
            // present.
            for (int i = 0; i < buckets.Count; i++)
            {
                foreach( Tuple<FurnitureData, int> tup in buckets[i] )
                {
                   itemBuckets[i].Add(tup.Item1);
                }
                result.Add( i, itemBuckets[ i ] );
            }
            foreach( List<FurnitureData> bucketItems in result.Values )
            {
                Debug.LogError( " ITEM COUNT : " + bucketItems.Count );

                for(int i = 0; i < bucketItems.Count; i++)
                {
                    Debug.LogError( "ItemName : " + bucketItems[i].displayName );
                }
            }

            return result;
        }

        /// <summary>
        /// A comparer for sorting by score, highest first, because it compares b with a. Example: a
        /// scoring 1 and b scoring 3 gives 3.CompareTo(1) = 1, so a sorts after b.
        /// </summary>
        public static int CompareScoredFurniture( Tuple<FurnitureData, int> a, Tuple<FurnitureData, int> b )
        {
           return b.Item2.CompareTo( a.Item2 );
        }

        // Utils
        public static ExpressionDelegate GetExpression( RuleExpression ruleExpression )
        {
    		// Throws KeyNotFoundException if the expression is not in the table.
    		return expressions[ ruleExpression ];
        }

        public static EvaluatorDelegate GetEvaluator( RuleEvaluator ruleEvaluator )
        {
            // Throws KeyNotFoundException if the evaluator is not in the table.
            return evaluators[ ruleEvaluator ];
        }
        
        #region Delegates
        
        /// <summary>
        /// Signature shared by all comparisons: the item and the rule parameter's value.
        /// </summary>
        public delegate bool EvaluatorDelegate( FurnitureData data, long value );
        public static bool CompareBrand( FurnitureData furniture, long value )
        {
            return furniture.brandID == value;
        }

        public static bool CompareItemID( FurnitureData furniture, long value )
        {
            return furniture.id == value;
        }

        public static bool CompareGroupID( FurnitureData furniture, long value )
        {
            return furniture.groupID == value;
        }

        public static bool CompareCategory( FurnitureData furniture, long value )
        {
            // Passes on any overlap of category bits. Example: mask 0b0110 with value 0b0100 gives
            // 0b0100 → true; value 0b1000 gives 0 → false.
            return ( furniture.categoryMask & value ) != 0;
        }

        public static bool CompareMaterial( FurnitureData furniture, long value )
        {
            return ( furniture.materialMask & value ) != 0;
        }
        
        public static bool CompareColor( FurnitureData furniture, long value )
        {
            return ( furniture.colorMask & value ) != 0;
        }
        
        public static bool ComparePattern( FurnitureData furniture, long value )
        {
            return ( furniture.patternMask & value ) != 0;
        }

        public static bool CompareStyle( FurnitureData furniture, long value )
        {
            return ( furniture.styleMask & value ) != 0;
        }

        /// <summary>
        /// Signature for rule expressions: the number of passing items and the target to compare it
        /// with.
        /// </summary>
        public delegate bool ExpressionDelegate( int currentValue, int targetValue );
        
        private static bool OrMore( int current, int rule )
        {
            return current >= rule;
        }

        private static bool None( int current, int rule )
        {
        	// Ignores the target; only zero matches pass.
        	return current == 0;
        }

        private static bool All( int current, int rule )
        {
        	// Exact equality, so Check has to set the target to the furniture count first.
        	return current == rule;
        }

        #endregion
    }
}
