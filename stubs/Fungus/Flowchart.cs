// Stand-in for Fungus's Flowchart (Fungus): owns the Blocks on its object and the variables, runs blocks as coroutines, substitutes {$key} in text.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Fungus
{
    /// <summary>
    /// Blocks are found by name among the Block components on this object and started as coroutines
    /// of this Flowchart. The typed getters and setters go through GetVariable&lt;T&gt;, which
    /// warns on a missing or mistyped key. In that case the getters give false, 0 or an empty
    /// string, and the setters do nothing.
    /// </summary>
    [AddComponentMenu("")]
    public class Flowchart : MonoBehaviour
    {
        [SerializeField] protected List<Variable> variables = new List<Variable>();

        static readonly Regex substitutionPattern = new Regex(@"\{\$(.*?)\}");

        /// <summary>
        /// Fungus returns the serialized list itself here. This stub builds a new list that also
        /// takes in child Variable components owned by this Flowchart, so adding to the result
        /// registers nothing.
        /// </summary>
        public virtual List<Variable> Variables
        {
            get
            {
                var result = new List<Variable>();
                if (variables != null)
                {
                    foreach (var variable in variables)
                    {
                        if (variable != null && !result.Contains(variable))
                        {
                            result.Add(variable);
                        }
                    }
                }
                foreach (var variable in GetComponentsInChildren<Variable>(true))
                {
                    if (!result.Contains(variable) && OwnerOf(variable) == this)
                    {
                        result.Add(variable);
                    }
                }
                return result;
            }
        }

        public virtual Block FindBlock(string blockName)
        {
            foreach (var block in GetComponents<Block>())
            {
                if (block.BlockName == blockName)
                {
                    return block;
                }
            }
            return null;
        }

        public virtual bool HasBlock(string blockName)
        {
            return FindBlock(blockName) != null;
        }

        public virtual void ExecuteBlock(string blockName)
        {
            var block = FindBlock(blockName);
            if (block == null)
            {
                Debug.LogError("Fungus: block " + blockName + " does not exist in flowchart " + name);
                return;
            }
            if (!ExecuteBlock(block))
            {
                Debug.LogWarning("Fungus: block " + blockName + " failed to execute");
            }
        }

        public virtual bool ExecuteBlock(Block block, int commandIndex = 0, Action onComplete = null)
        {
            if (block == null)
            {
                Debug.LogError("Fungus: block must not be null");
                return false;
            }
            if (block.gameObject != gameObject)
            {
                Debug.LogError("Fungus: block " + block.BlockName + " must belong to the same gameobject as this Flowchart");
                return false;
            }
            if (block.IsExecuting())
            {
                Debug.LogWarning("Fungus: block " + block.BlockName + " cannot be called again while it is still executing");
                return false;
            }
            StartCoroutine(block.Execute(commandIndex, onComplete));
            return true;
        }

        public virtual void StopAllBlocks()
        {
            foreach (var block in GetComponents<Block>())
            {
                if (block.IsExecuting())
                {
                    block.Stop();
                }
            }
        }

        public virtual bool HasExecutingBlocks()
        {
            return GetExecutingBlocks().Count > 0;
        }

        public virtual List<Block> GetExecutingBlocks()
        {
            var executing = new List<Block>();
            foreach (var block in GetComponents<Block>())
            {
                if (block.IsExecuting())
                {
                    executing.Add(block);
                }
            }
            return executing;
        }

        public virtual Variable GetVariable(string key)
        {
            foreach (var variable in Variables)
            {
                if (variable.Key == key)
                {
                    return variable;
                }
            }
            return null;
        }

        public virtual T GetVariable<T>(string key) where T : Variable
        {
            var variable = GetVariable(key) as T;
            if (variable == null)
            {
                Debug.LogWarning("Fungus: variable " + key + " of type " + typeof(T).Name + " not found in flowchart " + name);
            }
            return variable;
        }

        public virtual bool HasVariable(string key)
        {
            return GetVariable(key) != null;
        }

        public virtual bool GetBooleanVariable(string key)
        {
            var variable = GetVariable<BooleanVariable>(key);
            return variable != null && variable.Value;
        }

        public virtual void SetBooleanVariable(string key, bool value)
        {
            var variable = GetVariable<BooleanVariable>(key);
            if (variable != null)
            {
                variable.Value = value;
            }
        }

        public virtual int GetIntegerVariable(string key)
        {
            var variable = GetVariable<IntegerVariable>(key);
            return variable != null ? variable.Value : 0;
        }

        public virtual void SetIntegerVariable(string key, int value)
        {
            var variable = GetVariable<IntegerVariable>(key);
            if (variable != null)
            {
                variable.Value = value;
            }
        }

        public virtual string GetStringVariable(string key)
        {
            var variable = GetVariable<StringVariable>(key);
            return variable != null ? variable.Value : string.Empty;
        }

        public virtual void SetStringVariable(string key, string value)
        {
            var variable = GetVariable<StringVariable>(key);
            if (variable != null)
            {
                variable.Value = value;
            }
        }

        /// <summary>
        /// Only this Flowchart's variables are substituted here, while Fungus also applies the
        /// scene's other string substitution handlers.
        /// </summary>
        public virtual string SubstituteVariables(string input)
        {
            if (string.IsNullOrEmpty(input) || input.IndexOf("{$") < 0)
            {
                return input;
            }
            return substitutionPattern.Replace(input, match =>
            {
                var variable = GetVariable(match.Groups[1].Value);
                return variable != null ? variable.ToString() : match.Value;
            });
        }

        static Flowchart OwnerOf(Variable variable)
        {
            for (var t = variable.transform; t != null; t = t.parent)
            {
                var flowchart = t.GetComponent<Flowchart>();
                if (flowchart != null)
                {
                    return flowchart;
                }
            }
            return null;
        }
    }
}
