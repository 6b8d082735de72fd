#!/bin/sh
# Demo game 1.0: leaves a mark in its folder.
echo "game 1.0 started" > started.txt
