/*
 * Describes one stored-procedure parameter whose fourth constructor argument is kept either as its
 * value or as its size, depending on direction.
 */
using System;
using System.Data;

namespace DbCommon
{
    /// <summary>
    /// 存储过程参数：输入参数的第四个参数是值，输出参数的是长度
    /// </summary>
    public class StoreProcedureParameter
    {
        public DbType DbType { get; }
        public ParameterDirection Direction { get; }
        public string Name { get; }
        public object Value { get; }
        public int Size { get; }

        public StoreProcedureParameter(DbType dbType, ParameterDirection direction, string name, object value)
        {
            DbType = dbType;
            Direction = direction;
            Name = name;
            // Only Input keeps the argument as Value. Every other direction converts it to Size,
            // so passing 50 for an Output parameter gives Size 50 and Value null. A null argument
            // gives Size 0, and non-numeric text makes Convert.ToInt32 throw.
            if (direction == ParameterDirection.Input)
                Value = value;
            else
                Size = Convert.ToInt32(value);
        }
    }
}
