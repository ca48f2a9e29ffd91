/*
 * Plain holder pairing a money source code with its MoneySourceType.
 */
using System;

namespace Yandex.Money.API
{
    public class MoneySource
    {
        public string Code { get; set; }
        public MoneySourceType Type { get; set; }
    }
}
